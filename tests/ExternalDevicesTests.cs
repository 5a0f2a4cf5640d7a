using SolvoTra.ExternalDevices;
using Xunit;

namespace SolvoTra.Tests
{
	public class ExternalDevicesTests
	{
		[Fact]
		public void ET312ConnectFailsWhenItsPortCannotBeOpened()
		{
			ET312 box = ET312.GetET312Controller();

			Assert.False(box.Connect());
			Assert.False(box.Connected);
		}
	}
}
