// Stand-in for the client of the sign-in service, which can't be had here: the project only asks
// for its instance and hands it on.
namespace Contract.Common
{
	public interface IAccountsClient
	{
	}

	public class AccountsClient : IAccountsClient
	{
		private static readonly AccountsClient instance = new AccountsClient();

		public static AccountsClient Instance()
		{
			return instance;
		}
	}
}
