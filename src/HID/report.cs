/*
 * Carries one HID report, an ID byte plus its data buffer, held by reference. It is used both for
 * frames Form1 writes and for the DataReceived events it handles.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;//提供对可靠性策略的定义，例如情景准备(CER)区域
using System.Reflection;              //发现例程
using System.Threading;               //产生和控制线程
using System.IO;                      //读写文件
using System.Security.Permissions;

namespace HID
{
    public class report : EventArgs{
        public readonly byte reportID;
        public readonly byte[] reportBuff;
        public report(byte id,byte[] arrayBuff) {
            reportID = id;
            reportBuff = arrayBuff;
        }
    }
}
