using System;
using System.Collections.Generic;
using System.Linq;
using DALMELIO.Model.ISDK;
using DALMELIO.Model.Common;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace DALMELIO.Model.OtherSDK
{
    /// <summary>
    /// Buffers text from the keyboard port, splits it into messages on a background thread and
    /// turns supported command codes into PTZ adjustments on RelationEncoder.
    /// </summary>
    public class MKeyboardControl : MIKeyboardControl, IDisposable
    {
        private object _syncObj = null;


        /// <summary>
        /// Commands are ignored while this is null; assigning it switches which camera the keyboard
        /// drives.
        /// </summary>
        public MIEntity RelationEncoder { get; set; }

        private Thread _thread;
        SerialPort ser;
        StringBuilder sb;
        /// <summary>
        /// The constructor opens the port straight away, so a new instance begins handling input at
        /// once.
        /// </summary>
        public MKeyboardControl()
        {
            sb = new StringBuilder();
            ser = SerialHelper.CreateSerialPort();
            _syncObj = new object();
            StartControl();
        }
        public void StartControl()
        {

            // Closes any port and parser thread already running so that calling StartControl again
            // reopens with the current settings instead of leaking the old port.
            StopControl();

            // Each serial setting comes from the parameter store, with the second value used when
            // the key is absent, for example COM1 at 9600 baud.
            string com = GlobalManager.ParamM["Keyboard_com", "COM1"];
            int rate = int.Parse(GlobalManager.ParamM["Keyboard_rate", "9600"]);
            // Parity and stop bits are read as enum names or numbers; a value that matches neither
            // makes Enum.Parse throw out of the constructor.
            Parity par = (Parity)Enum.Parse(typeof(Parity), GlobalManager.ParamM["Keyboard_parity", "2"]);
            int dataBit = int.Parse(GlobalManager.ParamM["Keyboard_databit", "7"]);
            StopBits stop = (StopBits)Enum.Parse(typeof(StopBits), GlobalManager.ParamM["Keyboard_stopbit", "1"]);

            #region  创建串口对象
            ser = SerialHelper.CreateSerialPort(com, rate, par, dataBit, stop);
            #endregion

            #region 开启串口通讯

            bool ret = SerialHelper.OpenEx(ser, true, ser_DataReceived);

            // When the port fails to open the parser thread is not started, so nothing is handled
            // until StartControl succeeds later.
            if (!ret)
            {
                return;
            }
            #endregion
            #region 进行数据解析
            _thread = new Thread(DataSer);
            _thread.TrySetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            #endregion

        }
        private void ser_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            lock (_syncObj)
            {
                // Appends whatever has arrived, which may be part of a message or several
                // messages; splitting into messages is left to DataSer.
                sb.Append(sp.ReadExisting());
            }
        }
        public void StopControl()
        {
            //串口关闭
            if (ser != null)
            {
                SerialHelper.DisposeEx(ser, ser_DataReceived);
                ser = null;
            }
            if (_thread != null)
            {
                // Clearing _thread ends the DataSer loop of the old thread.
                _thread = null;
            }
            // Clears buffered text so a restart does not parse leftovers from the previous port.
            sb.Clear();
        }

        private void DataSer()
        {
            // Runs as a background thread while it is still _thread, and stops when StopControl
            // clears or replaces _thread or the process exits.
            while (_thread == Thread.CurrentThread)
            {
                // Holds the same lock as the receive handler so the serial thread cannot append
                // while this pass reads and trims the buffer.
                lock (_syncObj)
                {
                    try
                    {
                        var data = sb.ToString();
                        var list = data.Split('\r').ToList();
                        // The piece after the last carriage return is a message still arriving
                        // and stays in the buffer for a later pass. Of the rest, only pieces of at
                        // least 11 characters count as messages; shorter fragments are dropped
                        // from this pass and removed with the message after them.
                        list.RemoveAt(list.Count - 1);
                        list.RemoveAll(x => x.Length < 11);
                        for (int i = 0; i < list.Count; i++)
                        {
                            var vals = list[i].Split(',');
                            // Each message is removed from the front of the buffer, up to and
                            // including its carriage return, before it is handled, so one that
                            // fails is not read again.
                            sb.Remove(0, sb.ToString().IndexOf('\r', sb.ToString().IndexOf(list[i])) + 1);
                            // Fields are comma separated with the command code in the second field
                            // and its parameter in the third; a message with fewer fields or a
                            // non-numeric code throws and the empty catch ends the pass, and the
                            // messages after it are handled next pass.
                            MKeyboardData datamodel = new MKeyboardData() { Cmd = int.Parse(vals[1]), Params = vals[2] };
                            OnKeyboardDataReveived(datamodel);
                        }
                    }
                    catch { }
                }
                //必须小于报文1/2，否则可能掉帧
                Thread.Sleep(10);
            }

        }
        public void Dispose()
        {
            this.StopControl();
        }
        /// <summary>
        /// Maps a command code to a PTZ action; codes not listed, and the listed codes whose branch
        /// only breaks, do nothing.
        /// </summary>
        private void OnKeyboardDataReveived(MIKeyboardData data)
        {
            if (RelationEncoder == null) return;
            int cmd = data.Cmd;
            string param = data.Params;
            int val = 0;
            PTZControlTypes type;
            switch (cmd)
            {
                case 96:
                    type = PTZControlTypes.CameraZoom;
                    // Zoom, focus and the two adjust codes scale the keyboard value by three, so a
                    // parameter of 5 sends 15.
                    val = int.Parse(param) * 3;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 97:
                    type = PTZControlTypes.FocusAjust;
                    val = int.Parse(param) * 3;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 98:
                    type = PTZControlTypes.LUAjust;
                    val = int.Parse(param) * 3;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 99:
                    type = PTZControlTypes.LRAjust;
                    val = int.Parse(param) * 3;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 86:
                    type = PTZControlTypes.Up;
                    val = int.Parse(param);
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);

                    break;
                case 87:
                    type = PTZControlTypes.Down;
                    // Down, left and subtract-zoom negate the value, so a parameter of 5 sends -5
                    // while the paired direction sends 5.
                    val = int.Parse(param) * -1;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 88:
                    type = PTZControlTypes.Right;
                    val = int.Parse(param);
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 89:
                    type = PTZControlTypes.Left;
                    val = int.Parse(param) * -1;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 90:
                    type = PTZControlTypes.AddZoom;
                    val = int.Parse(param);
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;
                case 91:
                    type = PTZControlTypes.SubZoom;
                    val = int.Parse(param) * -1;
                    RelationEncoder.EncoderCtrl.PTZCtrl.PTZAdjustSet(type, val);
                    break;

                case 74:
                    break;//左移直接使用左
                case 62:
                    break;//右移直接使用右
                case 63:
                    break;//上移直接使用上
                case 64:
                    break;//下移直接使用下
                case 66:
                    break;//快速移动
                case 67:
                    break;//镜头视野放大
                case 68:
                    break;//镜头视野缩小
                case 70:
                    break;//连续光阔加
                case 71:
                    break;//连续光阔减
                case 72:
                    break;//连续焦距加
                case 75:
                    break; //灯光开启(1)/关闭(2)
                case 26:
                    break; //球机视野放大
                case 76:
                    break;//录像开启(1)/停止(2)
                case 94:
                    break;//普通/重要
                case 65:
                    break; //启停巡航(1)/停止(2)
                case 69:
                    break;//锁定解锁
                case 73:
                    break;//自动聚焦
                case 77:
                    break;//一次扫描
                case 78:
                    break;//左限位设置
                case 79:
                    break;//右限位设置
                case 80:
                    break;//启停巡边(两限位设置后)
                case 81:
                    break;//停止
                case 82:
                    break;//清除预置点(1-1)
                case 83:
                    break;//预制点设置(1-2)
                case 84:
                    break;//预制点调用(1-3)
                case 85:
                    break;//自动
                case 92:
                    break;//解码器选择
                case 93:
                    break;//云台控制解锁
                case 95:
                    break;//解码器通道确定

                default:
                    break;
            }
        }
    }
    public class MKeyboardData : MIKeyboardData
    {

        public DateTime RecevidTime { get; set; }


        public int Cmd { get; set; }


        public string Params { get; set; }
    }

    public static class SerialHelper
    {
        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <returns></returns>
        public static SerialPort CreateSerialPort()
        {
            return new SerialPort();
        }

        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <param name="portStr">端口号字符串</param>
        /// <returns></returns>
        public static SerialPort CreateSerialPort(string portStr)
        {
            return new SerialPort(portStr);
        }

        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <param name="portStr">端口号字符串</param>
        /// <param name="rate">串口波特率</param>
        /// <returns></returns>
        public static SerialPort CreateSerialPort(string portStr, int rate)
        {
            return new SerialPort(portStr, rate);
        }

        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <param name="portStr">端口号字符串</param>
        /// <param name="rate">串口波特率</param>
        /// <param name="parity">奇偶校验位</param>
        /// <returns></returns>
        public static SerialPort CreateSerialPort(string portStr, int rate, Parity parity)
        {
            return new SerialPort(portStr, rate, parity);
        }

        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <param name="portStr">端口号字符串</param>
        /// <param name="rate">串口波特率</param>
        /// <param name="parity">奇偶校验位</param>
        /// <param name="dataB">数据位</param>
        /// <returns></returns>
        public static SerialPort CreateSerialPort(string portStr, int rate, Parity parity, int dataB)
        {
            return new SerialPort(portStr, rate, parity, dataB);
        }

        /// <summary>
        /// 创建SerialPort串口对象
        /// </summary>
        /// <param name="portStr">端口号字符串</param>
        /// <param name="rate">串口波特率</param>
        /// <param name="parity">奇偶校验位</param>
        /// <param name="dataB">数据位</param>
        /// <param name="stopB">停止位</param>
        /// <returns></returns>
        public static SerialPort CreateSerialPort(string portStr, int rate, Parity parity, int dataB, StopBits stopB)
        {
            return new SerialPort(portStr, rate, parity, dataB, stopB);
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="sp"></param>
        /// <param name="dtr">dtr信号是否可用</param>
        /// <param name="action">进行数据操作</param>
        public static bool OpenEx(this SerialPort sp, bool dtr, SerialDataReceivedEventHandler action)
        {
            try
            {
                //此属性指示在串行通信过程中是否启用数据终端就绪(DTR)信号。
                sp.DtrEnable = dtr;
                //绑定数据接受事件，执行数据接受方法
                sp.DataReceived += action;
                //打开串口
                sp.Open();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 释放串口占用资源
        /// </summary>
        /// <param name="sp"></param>
        public static void DisposeEx(this SerialPort sp, SerialDataReceivedEventHandler action)
        {
            if (sp != null)
            {
                sp.DataReceived -= action;
                //关闭串口
                sp.Close();
                //释放资源
                sp.Dispose();
            }
        }
    }
}
