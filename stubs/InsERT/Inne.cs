// Stand-in of InsERT nexo's Sfera SDK (host: the nexo ERP): product ids, connections to the
// company's SQL Server database, and the SDK namespaces the program imports that give it nothing
// it uses (each holds one internal marker so the namespace exists).
using System;
using System.Data.Common;
using System.Data.SqlClient;
using InsERT.Moria.Sfera;

namespace InsERT.Mox.Product
{
    public enum ProductId
    {
        Subiekt
    }
}

namespace InsERT.Mox.DatabaseAccess
{
    [Flags]
    public enum DbConnectionFlags
    {
        Write = 1,
        AutoOpenConnection = 2,
        SelfUpgrade = 4,
        IgnoreError = 8
    }

    public interface IDbConnectionFactory
    {
        DbConnection CreateConnection(DbConnectionFlags flagi);
    }

    /// <summary>
    /// Hands back a new, closed connection to the company's SQL Server database.
    /// </summary>
    internal class FabrykaPolaczen : IDbConnectionFactory
    {
        private readonly DanePolaczenia dane;

        public FabrykaPolaczen(DanePolaczenia dane)
        {
            this.dane = dane;
        }

        public DbConnection CreateConnection(DbConnectionFlags flagi)
        {
            return new SqlConnection(dane.ConnectionString());
        }
    }
}

namespace InsERT.Mox.Linq
{
    public static class Enumerable
    {
    }
}

namespace InsERT
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.API
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.DaneDomyslne
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.SlownikiWlasne
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.CechyZSerii
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.ModelDanych.DTO
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.SqlSupport
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.SlownikiUzytkownika
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.BibliotekaDokumentow
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.Rozszerzanie
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.Sfera.Interfaces
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Moria.CennikiICeny.Enumy
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Mox.Core
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Mox.Library
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Mox.DataAccess
{
    internal static class Znacznik
    {
    }
}

namespace InsERT.Standard
{
    internal static class Znacznik
    {
    }
}
