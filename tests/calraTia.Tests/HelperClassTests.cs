using System;
using System.IO;
using Xunit;

namespace calraTia.Tests
{
    [Collection("env")]
    public class HelperClassTests
    {
        [Fact]
        public void B64encodeGivesTheFileBytesInBase64()
        {
            string file = Path.GetTempFileName();
            byte[] bytes = { 0, 1, 2, 250, 255, 37 };
            File.WriteAllBytes(file, bytes);
            Assert.Equal(Convert.ToBase64String(bytes), new HelperClass().b64encode(file));
            File.Delete(file);
        }
    }
}
