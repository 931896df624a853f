// Stand-in for the camera encoder, a device of the host program: it prints each PTZ adjustment
// it is sent, its type and value, one line each.
using System;
using DALMELIO.Model.ISDK;

namespace DALMELIO.Model.OtherSDK
{
    public class MCameraEncoder : MIEntity, MIEncoderCtrl, MIPTZCtrl
    {
        public MIEncoderCtrl EncoderCtrl => this;

        public MIPTZCtrl PTZCtrl => this;

        public void PTZAdjustSet(PTZControlTypes type, int val)
        {
            Console.WriteLine("PTZAdjustSet " + type + " " + val);
        }
    }
}
