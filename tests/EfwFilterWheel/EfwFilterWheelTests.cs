/*
 * Drives the filter-wheel API through its factory singleton: listing and lookup by id, an open,
 * move, calibrate and close cycle with the events it raises, an Open that races a move started
 * from another handle, and a Close while the wheel reads as removed. Every test works on the same
 * wheel, so where one test changes it, it puts it back: the removed flag is cleared in a finally
 * block.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SysaLix.EfwFilterWheel;
using Xunit;

namespace Tests.EfwFilterWheel
{
    // One class: the simulated wheel (stubs/native/EFW_filter.c) is shared by the whole process.
    public class EfwFilterWheelTests
    {
        /// <summary>
        /// Test hook exported by the native wheel library. The test sets 1 to make the wheel read
        /// as removed and sets 0 to restore it.
        /// </summary>
        [DllImport("EFW_filter_x64.dll")]
        private static extern void EFWStubSetRemoved(int value);

        /// <summary>
        /// Each call asks the factory again for the first listed id. The race test shows that two
        /// such handles observe the same wheel state.
        /// </summary>
        private static Device Wheel() => DeviceFactory.Instance.GetDevice(DeviceFactory.Instance.GetDeviceList().Data[0]).Data;

        [Fact]
        public void ListsWheelsAndFindsThemById()
        {
            // Only id 1 is listed. An unknown id does not throw; it gives a failed result with
            // code -1 and message NotFound.
            Assert.Equal(new[] { 1 }, DeviceFactory.Instance.GetDeviceList().Data);
            Assert.Equal(1, DeviceFactory.Instance.GetDevice(1).Data.Id);
            var missing = DeviceFactory.Instance.GetDevice(99);
            Assert.False(missing.Success);
            Assert.Equal(-1, missing.Code);
            Assert.Equal("NotFound", missing.Message);
        }

        [Fact]
        public void OpensMovesCalibratesAndCloses()
        {
            var wheel = Wheel();
            var log = new List<string>();
            wheel.ChangingFilter += (s, e) => log.Add($"changing {e.From}>{e.To}");
            wheel.FilterChanged += (s, e) => log.Add($"changed {e.From}>{e.To}");
            wheel.StatusChanged += (s, e) => log.Add($"status {e.To}");

            Assert.True(wheel.Open());
            Assert.True(wheel.IsOpened);
            // The target always differs from the current slot, so a real move and its events take
            // place. From 5 the wheel goes to 2, and from anything else it goes to 5.
            int from = wheel.Position, to = from == 5 ? 2 : 5;
            Assert.True(wheel.SetPosition(to));
            Assert.Equal(to, wheel.Position);
            // Slot 7 is accepted in the race test, but 8 is refused here.
            Assert.False(wheel.SetPosition(8));
            Assert.True(wheel.Calibrate());
            // Calibration leaves the wheel at slot 0.
            Assert.Equal(0, wheel.Position);
            Assert.True(wheel.Close());
            Assert.False(wheel.IsOpened);

            // Busy entries are dropped from the comparison, so their number and place don't
            // matter. Everything else must come in exactly this order: Open logs nothing, the move
            // logs changing then changed, and the three status entries follow, with NotReady last.
            Assert.Equal(new[] { $"changing {from}>{to}", $"changed {from}>{to}", "status Init", "status Ready", "status NotReady" },
                log.FindAll(l => l != "status Busy"));
        }

        [Fact]
        public async Task OpenDuringAMoveToAnotherSlotEnds()
        {
            var mover = Wheel();
            // Starting from slot 0 makes the move to 7 the longest one used in these tests, so it
            // can be seen in flight.
            Assert.True(mover.SetPosition(0));
            var move = Task.Run(() => mover.SetPosition(7));
            var other = Wheel();
            // While the move runs, the wheel reports position -1. The second handle polls for that
            // for up to 2 s, so the move is known to be under way before Open is called.
            Assert.True(SpinWait.SpinUntil(() => other.Position == -1, 2000));

            var open = Task.Run(() => other.Open());
            // WhenAny returns the open task only if Open finished within 5 s, so a hang while the
            // other handle's move is running fails here.
            Assert.Same(open, await Task.WhenAny(open, Task.Delay(5000)));
            Assert.True(await open);
            Assert.True(await move);
            // Both calls succeed, and the second handle reads the first handle's target.
            Assert.Equal(7, other.Position);
        }

        [Fact]
        public void CloseOfARemovedWheelFailsAndKeepsItOpen()
        {
            var wheel = Wheel();
            Assert.True(wheel.Open());
            // From here the wheel reads as removed. The finally block clears this so the shared
            // wheel is present again for the other tests.
            EFWStubSetRemoved(1);
            try
            {
                // A removed wheel reports -1. Close then fails and leaves the handle counted as
                // opened.
                Assert.Equal(-1, wheel.Position);
                Assert.False(wheel.Close());
                Assert.True(wheel.IsOpened);
            }
            finally { EFWStubSetRemoved(0); }
        }
    }
}
