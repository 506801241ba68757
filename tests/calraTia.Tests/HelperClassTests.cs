/*
 * Checks two HelperClass behaviours. b64encode must return the Base64 of a file's bytes, including
 * while another handle holds the file open for reading. Com and HelperClass must both report no
 * IObjectSafety options and turn down requests to enable them. The class is in the xUnit
 * collection "env", so it never runs at the same time as other classes in that collection.
 */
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
            // The bytes include values above 127, which would not survive a round trip through a
            // text encoding.
            byte[] bytes = { 0, 1, 2, 250, 255, 37 };
            File.WriteAllBytes(file, bytes);
            Assert.Equal(Convert.ToBase64String(bytes), new HelperClass().b64encode(file));
            // a file that another program holds open for reading can still be read
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // If b64encode opens a form, such as an error box, the callback closes it so the
                // call can return. The watcher is aborted as soon as the call is done.
                var closer = TestEnvironment.WhenShown<System.Windows.Forms.Form>(f => f.Close());
                string encoded = new HelperClass().b64encode(file);
                closer.Abort();
                Assert.Equal(Convert.ToBase64String(bytes), encoded);
            }
            File.Delete(file);
        }

        [Fact]
        public void ObjectSafetyIsTheStandardInterfaceAndRefusesUntrustedScripts()
        {
            Assert.Equal(new Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), typeof(IObjectSafety).GUID);
            Guid dispatch = new Guid("00020400-0000-0000-C000-000000000046");
            foreach (IObjectSafety safety in new IObjectSafety[] { new Com(), new HelperClass() })
            {
                // Both out values must be zero, meaning no safety option is claimed for the
                // interface ID given.
                safety.GetInterfaceSafetyOptions(ref dispatch, out int supported, out int enabled);
                Assert.Equal(0, supported);
                Assert.Equal(0, enabled);
                // INTERFACESAFE_FOR_UNTRUSTED_CALLER and _DATA are refused
                Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref dispatch, 1, 1));
                Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref dispatch, 2, 2));
            }
        }
    }
}
