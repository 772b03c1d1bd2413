/*
 * Runs an operation end to end against two fresh SQLite files and checks both the copied rows and
 * the saved log. Add stores an operation and returns it by code through the service, which yields
 * null when it is not active. Query runs SQL and returns the first column of the first row. Logged
 * gives the service a new context before reading the last execution's single log.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Linq;
using VallaLio.Business.Etl.Data.Context;
using VallaLio.Business.Etl.Domain.EtlContext;
using VallaLio.Business.Etl.Service.Etl;
using VallaLio.Business.Etl.Service.EtlContext;
using VallaLio.Seed.NLayer.Data;
using Xunit;

public class EtlTests
{
  /// <summary>
  /// Every context uses the configured database, so operations from earlier runs remain; GUID codes
  /// keep lookups apart.
  /// </summary>
  private readonly EtlOperationApplicationService service = new() { EtlCtx = new EtlContext() };

  private EtlOperationDto Add(EtlOperationConfig config, DateTime? activated)
  {
    var operation = new EtlOperation { UniqueCode = Guid.NewGuid().ToString(), ActivatedDate = activated, Config = config };
    service.EtlCtx.Set<EtlOperation>().Add(operation);
    service.EtlCtx.SaveChanges();
    return service.GetActiveOperation(operation.UniqueCode);
  }

  private static object Query(string connStr, string sql)
  {
    using var connection = new SqliteConnection(connStr);
    connection.Open();
    return new SqliteCommand(sql, connection).ExecuteScalar();
  }

  private string Logged(EtlOperationDto operation)
  {
    service.EtlCtx = new EtlContext();
    var execution = service.GetActiveOperation(operation.UniqueCode).Executions.Last();
    // ExecuteOperation adds one log per execution, so Single holds.
    var log = execution.Logs.Single();
    return $"{execution.Completed} {log.Status} {log.StatusMessage} {log.RowOffset} {log.BatchOffset} {log.SetOffset}";
  }

  [Fact]
  public void ListsFindsAndExecutes()
  {
    // New GUID-named files give each run empty databases.
    var source = $"Data Source={Guid.NewGuid()}";
    var target = $"Data Source={Guid.NewGuid()}";
    Query(source, "CREATE TABLE Src (Code, Price); INSERT INTO Src VALUES (1, 2), (3, 4), (5, 6), (7, 8), (9, 0)");
    Query(target, "CREATE TABLE Dst (Sku, Amount); INSERT INTO Dst VALUES (0, 0)");
    // DeleteFirst clears the seeded (0, 0) row; BatchSize and SetSize of 2 yield the offsets
    // checked below.
    var operation = Add(new EtlOperationConfig { FromQuery = "SELECT * FROM Src", InputConnStr = source, OutputConnStr = target, ToTable = "Dst", Mappings = "Code=Sku,Price=Amount", DeleteFirst = true, BatchSize = 2, SetSize = 2 }, DateTime.Now);
    Assert.Contains(service.GetActiveOperations(), o => o.UniqueCode == operation.UniqueCode);
    Assert.Null(Add(null, null));
    // Skips the row whose Code is 5; SQLite returns integers as long, hence the cast, and op is
    // compared by reference with the passed DTO.
    service.ExecuteOperation(operation, (row, op) => op == operation && (long)row["Code"] != 5 ? RowOperation.Insert : RowOperation.Skip);
    // Each row prints as Sku followed by Amount, so (1, 2) gives 12; (5, 6) is absent.
    Assert.Equal("12 34 78 90", Query(target, "SELECT group_concat(Sku || Amount, ' ') FROM Dst"));
    // StatusMessage is null and prints empty; five rows, two batches, 2 / 2 = 1 set.
    Assert.Equal("True Completed  5 2 1", Logged(operation));
    // Changes only the DTO, which the run reads its query from.
    operation.Config.FromQuery = "SELECT * FROM Missing";
    var e = Assert.Throws<SqliteException>(() => service.ExecuteOperation(operation, (row, op) => RowOperation.Insert));
    // Reading fails before any row, so the new execution stays incomplete with zero offsets.
    Assert.Equal($"False Failed {e.Message} 0 0 0", Logged(operation));
  }
}
