/*
 * Checks that two CMultipleInstancePreventer objects built on the program's mutex name cannot both
 * acquire it. The first acquires the mutex, the second is refused, and the first releases it
 * before disposal.
 */
using DranoLor.Common;
using WinUpGrd.General;
using Xunit;

namespace WinUpGrd.Tests
{
    public class StartTests
    {
        [Fact]
        public void SecondInstanceIsRefusedWhileTheFirstHoldsTheMutex()
        {
            Machine.UseNewSystemDrive();
            using (CMultipleInstancePreventer first = new CMultipleInstancePreventer(AppInitialParams.MY_MUTEX_NAME, false))
            using (CMultipleInstancePreventer second = new CMultipleInstancePreventer(AppInitialParams.MY_MUTEX_NAME, false))
            {
                Assert.True(first.GetMutex());
                Assert.False(second.GetMutex());
                first.ReleaseMutex();
            }
        }
    }
}
