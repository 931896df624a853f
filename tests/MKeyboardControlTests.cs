/*
 * Drives the keyboard control over a real pseudo-terminal line and checks, through a recording
 * camera, which PTZ adjustments each stream of frames yields. Each test instance creates its own
 * temporary directory and socat pair in the constructor, writes Params.ini so that Keyboard_com
 * names the port end, and tears the pair down in Dispose. Frames go in through Send on the keys
 * end, and RecordingCamera.Calls waits for them to arrive and returns a snapshot of what was
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DALMELIO.Model.ISDK;
using DALMELIO.Model.OtherSDK;
using Xunit;

// The tests share the settings file and each opens a pty pair, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DALMELIO.Tests
{
    /// <summary>
    /// Records each PTZ adjustment it is sent, as "Type value".
    /// </summary>
    public class RecordingCamera : MIEntity, MIEncoderCtrl, MIPTZCtrl
    {
        /// <summary>
        /// Written by whichever thread delivers adjustments and read by the test thread, so adds
        /// and the snapshot both lock on it.
        /// </summary>
        private readonly List<string> _calls = new List<string>();

        public MIEncoderCtrl EncoderCtrl => this;

        public MIPTZCtrl PTZCtrl => this;

        public void PTZAdjustSet(PTZControlTypes type, int val)
        {
            lock (_calls) _calls.Add(type + " " + val);
        }

        /// <summary>
        /// Waits until count calls have come, or a few seconds, then a little longer for any extra.
        /// </summary>
        public List<string> Calls(int count)
        {
            // Polls for at most 100 × 50 ms, about five seconds, so a missing call fails the test
            // instead of hanging it.
            for (int i = 0; i < 100 && _calls.Count < count; i++) Thread.Sleep(50);
            // The extra wait lets surplus calls land, so the exact-list asserts also catch frames
            // handled twice.
            Thread.Sleep(300);
            lock (_calls) return new List<string>(_calls);
        }
    }

    /// <summary>
    /// Each test gets a serial line of its own: a socat pty pair, with the keyboard control on the
    /// port end and frames written to the keys end. The shim in stubs/ must be preloaded.
    /// </summary>
    public class MKeyboardControlTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly Process _socat;
        private static readonly string SettingsFile = Path.Combine(AppContext.BaseDirectory, "Params.ini");

        private string Port => Path.Combine(_dir, "port");

        private string Keys => Path.Combine(_dir, "keys");

        public MKeyboardControlTests()
        {
            // Both ends are raw with echo off, so the written bytes reach the port end unchanged
            // and nothing is echoed back to it.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Keys}");
            // socat creates the links asynchronously, so writes before they exist would create
            // ordinary files instead.
            for (int i = 0; i < 100 && !File.Exists(Keys); i++) Thread.Sleep(50);
            Settings("Keyboard_com=" + Port);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }

        private static void Settings(params string[] lines)
        {
            // Replaces the whole file, so any key not listed falls back to the reader's default
            // value.
            File.WriteAllLines(SettingsFile, lines);
        }

        /// <summary>
        /// Each string is one write to the keys end.
        /// </summary>
        private void Send(params string[] writes)
        {
            foreach (string text in writes)
            {
                File.WriteAllText(Keys, text);
                // Spaces the writes so that each one arrives as a separate read, which is how
                // split and batched frames are exercised.
                Thread.Sleep(30);
            }
        }

        [Fact]
        public void FramesDriveTheCamera()
        {
            var camera = new RecordingCamera();
            using (var keyboard = new MKeyboardControl { RelationEncoder = camera })
            {
                // The frame split over two writes still counts once, one write carrying three
                // frames yields three calls, and the frames with "ab" and with no terminator add
                // nothing, so exactly four calls are expected.
                Send("01,96,05,01", "\r", "01,87,03,01\r01,88,07,01\r01,75,01,01\r", "01,96,ab,01\r", "01,89,02,01\r", "01,96,05");
                Assert.Equal(new[] { "CameraZoom 15", "Down -3", "Right 7", "Left -2" }, camera.Calls(4));
            }
        }

        [Fact]
        public void FramesWrittenOneByOneAreHandledOnceEach()
        {
            var camera = new RecordingCamera();
            var expected = new List<string>();
            using (var keyboard = new MKeyboardControl { RelationEncoder = camera })
            {
                // Counts from 99 to 112, fourteen frames, so the parameter grows from two digits
                // to three.
                for (int i = 99; i <= 112; i++)
                {
                    Send($"00,86,{i:00},00\r");
                    expected.Add("Up " + i);
                }
                Assert.Equal(expected, camera.Calls(14));
            }
        }

        [Fact]
        public void StartsWithoutThePortRestartsWithItAndStops()
        {
            // With no settings file the port is missing, and the constructor and Dispose must
            // still return without throwing.
            File.Delete(SettingsFile);
            new MKeyboardControl().Dispose();

            Settings("Keyboard_com=" + Port + "-missing");
            var camera = new RecordingCamera();
            var keyboard = new MKeyboardControl { RelationEncoder = camera };

            // The parameter store rereads the file on each lookup, so StartControl sees the
            // corrected port.
            Settings("Keyboard_com=" + Port);
            keyboard.StartControl();
            Send("01,88,02,01\r");
            Assert.Equal(new[] { "Right 2" }, camera.Calls(1));

            keyboard.Dispose();
            Send("01,88,03,01\r");
            // Calls(2) waits out its full timeout, and the list must still hold one entry: no
            // frame is handled after Dispose.
            Assert.Equal(new[] { "Right 2" }, camera.Calls(2));
        }

        [Fact]
        public void ParityAndStopBitsAreReadByNameOrNumber()
        {
            // Each pair gives parity and stop bits once as enum names and once as numbers.
            foreach (var (parity, stop) in new[] { ("Odd", "Two"), ("0", "1") })
            {
                Settings("Keyboard_com=" + Port, "Keyboard_parity=" + parity, "Keyboard_stopbit=" + stop);
                var camera = new RecordingCamera();
                using (var keyboard = new MKeyboardControl { RelationEncoder = camera })
                {
                    Send("01,90,04,01\r");
                    Assert.Equal(new[] { "AddZoom 4" }, camera.Calls(1));
                }
            }

            Settings("Keyboard_com=" + Port, "Keyboard_stopbit=Three");
            // A stop-bit value that is neither a name nor a number makes the constructor throw.
            Assert.Throws<ArgumentException>(() => new MKeyboardControl());
        }

        [Fact]
        public void FramesGoToTheCameraAssignedWhenTheyArrive()
        {
            var first = new RecordingCamera();
            var second = new RecordingCamera();
            using (var keyboard = new MKeyboardControl())
            {
                Send("01,91,01,01\r");
                // The frame sent before any camera is set must be finished before first is
                // assigned, so it is recorded by neither camera.
                Thread.Sleep(300);
                keyboard.RelationEncoder = first;
                Send("01,91,02,01\r");
                Assert.Equal(new[] { "SubZoom -2" }, first.Calls(1));

                keyboard.RelationEncoder = second;
                Send("01,97,03,01\r");
                Assert.Equal(new[] { "FocusAjust 9" }, second.Calls(1));
                Assert.Equal(new[] { "SubZoom -2" }, first.Calls(1));
            }
        }
    }
}
