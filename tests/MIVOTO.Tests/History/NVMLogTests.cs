using System.Linq;
using MIVOTO.Data.History;
using Xunit;

namespace MIVOTO.Tests.History
{
    public class NVMLogTests
    {
        [Fact]
        public void LogSkipsUnusedRecordsAndAShortTail()
        {
            var block = new byte[] { 1, 0, 0, 0, 2, 0, 3, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 5, 9, 9 };

            var log = NVMLogCollection.Parse(block).LogData;

            Assert.Equal(new uint[] { 1, 0 }, log.Select(x => x.Time));
            Assert.Equal(0x0500, log[1].Value);
        }
    }
}
