using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;

namespace eLinker
{
    /// <summary>
    /// Dostawca SQL Server dla EF6 rejestrowany w kodzie (na .NET nie czyta się App.config).
    /// EF znajduje tę klasę sam, bo leży w jednym zestawie z DBeLinker.
    /// </summary>
    public class KonfiguracjaEF : DbConfiguration
    {
        public KonfiguracjaEF()
        {
            SetProviderFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            SetProviderServices("System.Data.SqlClient", SqlProviderServices.Instance);
        }
    }
}
