using Xunit;

namespace BradaBex.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void GetDataEchoesTheValue()
        {
            Assert.Equal("You entered: 5", Api.Get("GetData?value=5").GetValue<string>());
        }
    }
}
