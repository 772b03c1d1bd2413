/*
 * Entity Framework Core context on SQLite for ETL operations, with the connection string read from
 * the EtlContext entry of the app configuration.
 */
using Microsoft.EntityFrameworkCore;
using System.Configuration;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Etl.Data.Context
{
  public class EtlContext : DbContext, IDataContext
  {
    public EtlContext()
    {
      // Creates the database and schema when the database does not exist yet.
      Database.EnsureCreated();
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
      optionsBuilder.UseSqlite(ConfigurationManager.ConnectionStrings["EtlContext"].ConnectionString);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      // Maps Config as an owned type, stored in the operation's own table.
      modelBuilder.Entity<Domain.EtlContext.EtlOperation>().OwnsOne(o => o.Config);
    }
  }
}
