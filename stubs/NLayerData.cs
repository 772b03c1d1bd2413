// Stand-in for the outside Seed.NLayer.Data library.
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace VallaLio.Seed.NLayer.Data
{
  public interface IDataContext
  {
    DbSet<T> Set<T>() where T : class;
    int SaveChanges();
  }

  public interface IRow
  {
    object this[string column] { get; }
  }

  public class Row : Dictionary<string, object>, IRow
  {
  }

  public enum RowOperation { Insert, Skip }
}
