using System;

namespace DALMELIO.Model.ISDK
{
    /// <summary>
    /// What the host holds of the keyboard control: the camera it drives and its release.
    /// </summary>
    public interface MIKeyboardControl : IDisposable
    {
        MIEntity RelationEncoder { get; set; }
    }

    /// <summary>
    /// One message from the keyboard: its command code and parameter.
    /// </summary>
    public interface MIKeyboardData
    {
        int Cmd { get; set; }

        string Params { get; set; }
    }

    /// <summary>
    /// A device of the host, here the camera encoder the keyboard drives.
    /// </summary>
    public interface MIEntity
    {
        MIEncoderCtrl EncoderCtrl { get; }
    }

    /// <summary>
    /// The encoder's controls.
    /// </summary>
    public interface MIEncoderCtrl
    {
        MIPTZCtrl PTZCtrl { get; }
    }

    /// <summary>
    /// Pan, tilt, zoom and focus control of the encoder's camera.
    /// </summary>
    public interface MIPTZCtrl
    {
        void PTZAdjustSet(PTZControlTypes type, int val);
    }

    public enum PTZControlTypes
    {
        CameraZoom,
        FocusAjust,
        LUAjust,
        LRAjust,
        Up,
        Down,
        Right,
        Left,
        AddZoom,
        SubZoom
    }
}
