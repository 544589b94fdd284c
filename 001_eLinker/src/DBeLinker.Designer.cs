namespace eLinker
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class DBeLinker : DbContext
    {
        public DBeLinker(string conn)
            : base(conn)
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<PowiazanieUstawienie> PowiazaniaUstawienia { get; set; }
        public virtual DbSet<Powiazanie> Powiazania { get; set; }
        public virtual DbSet<Ustawienie> Ustawienia { get; set; }
        public virtual DbSet<ProfilSerwera> ProfileSerwera { get; set; }
        public virtual DbSet<Zamowienie> Zamowienia { get; set; }
    }
}
