using Xunit;

namespace ELSATRA.Tests
{
    public class ServerTests
    {
        [Fact]
        public void DeviceConnectsAndRegisters()
        {
            using (ProtocolClient device = new ProtocolClient())
            {
                Assert.StartsWith("/00/", device.ReadUntil("CONNECTED"));
                string reply = device.Request("/00/02/REGISTER:??:Lounge PC:Media Center:Lounge:Desc:caps:127.0.0.1:", "REGISTERED");
                Assert.Matches(@"^/00/02/00:REGISTERED:\d+:Lounge PC:Media Center:Lounge:Desc:caps:127\.0\.0\.1:00:/\d+$", reply);
            }
        }
    }
}
