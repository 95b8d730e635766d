using Salary.Rule;
using Xunit;

namespace Salary.Tests
{
	public class RuleTests
	{
		[Fact]
		public void NewMemoIsUnread()
		{
			Assert.False(new Memo().State);
		}
	}
}
