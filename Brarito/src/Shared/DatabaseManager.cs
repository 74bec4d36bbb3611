/*
 * Exposes one client-data service and one user service as static singletons, created on first use
 * of the class, which the other managers read the current user and cached lists from.
 */
using Brarito.Services.Database.Client;
using Brarito.Services.Database.User;

namespace Brarito.Shared
{
    public class DatabaseManager
    {
        #region Properties (2) 

        public static IClientService CurrentClient { get; } = new ClientService();
        public static IUserService CurrentUser { get; } = new UserService();
        #endregion Properties 
    }
}
