/*
 * Saves a user name and password, reads them back, and reports whether a login is stored.
 */
namespace MelreRio.Services
{
    public interface ILoginStoreService
	{
		void SaveLogin (string userName, string password);

		string GetUserName ();

		string GetPassword ();

	    bool LoginExists();
	}
}
