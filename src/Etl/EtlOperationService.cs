/*
 * Reads active operations from the data context and runs one as a copy job between two SQLite
 * databases. ExecuteOperation first saves a new execution with a Running log, then streams rows
 * from the source query, asks the callback whether to insert each one through an insert built from
 * the mappings, and saves progress every BatchSize rows. The final status and last run time are
 * saved on success and failure, and failures are rethrown.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Etl.Domain.EtlContext;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Etl.Service.Etl
{
  public class EtlOperationService(IDataContext ctx)
  {
    public List<Domain.EtlContext.EtlOperation> GetActiveOperations()
    {
      var now = DateTime.Now;
      // Active means activated on or before now, not deactivated and inside the validity range; a
      // null ActivatedDate fails the comparison, so unactivated operations are excluded.
      return ctx.Set<Domain.EtlContext.EtlOperation>().Include(o => o.Executions).ThenInclude(e => e.Logs)
        .Where(o => o.ActivatedDate <= now && o.DeactivatedDate == null && o.ValidSinceDate <= now && (o.ValidToDate == null || o.ValidToDate >= now)).ToList();
    }

    public Domain.EtlContext.EtlOperation GetActiveOperation(string uniqueCode)
    {
      // Returns null when no active operation has the code.
      return GetActiveOperations().FirstOrDefault(o => o.UniqueCode == uniqueCode);
    }

    public void ExecuteOperation(EtlOperationDto operation, Func<IRow, object, RowOperation> rowOpFunc)
    {
      var log = new EtlOperationExecutionLog { Status = "Running", LastRun = DateTime.Now };
      var execution = new EtlOperationExecution { Logs = { log } };
      // An unknown Id makes Find return null and this line throw; saving here records the Running
      // log before any data moves.
      ctx.Set<Domain.EtlContext.EtlOperation>().Find(operation.Id).Executions.Add(execution);
      ctx.SaveChanges();
      var config = operation.Config;
      try
      {
        using SqliteConnection input = new(config.InputConnStr), output = new(config.OutputConnStr);
        input.Open();
        output.Open();
        if (config.DeleteFirst) { new SqliteCommand("DELETE FROM " + config.ToTable, output).ExecuteNonQuery(); }
        // Code=Sku,Price=Amount becomes the pairs [Code, Sku] and [Price, Amount].
        var pairs = config.Mappings.Split(',').Select(m => m.Split('=')).ToList();
        // For that example: INSERT INTO Dst (Sku,Amount) VALUES ($Code,$Price), values bound per
        // row.
        var insert = new SqliteCommand($"INSERT INTO {config.ToTable} ({string.Join(",", pairs.Select(p => p[1]))}) VALUES ({string.Join(",", pairs.Select(p => "$" + p[0]))})", output);
        using var reader = new SqliteCommand(config.FromQuery, input).ExecuteReader();
        while (reader.Read())
        {
          var row = new Row();
          for (var i = 0; i < reader.FieldCount; i++) { row[reader.GetName(i)] = reader.GetValue(i); }
          if (rowOpFunc(row, operation) == RowOperation.Insert)
          {
            insert.Parameters.Clear();
            foreach (var p in pairs) { insert.Parameters.AddWithValue("$" + p[0], row[p[0]]); }
            insert.ExecuteNonQuery();
          }
          // With BatchSize 2 and five rows, saves follow rows 2 and 4, giving BatchOffset 2 and,
          // with SetSize 2, SetOffset 1.
          if (++log.RowOffset % config.BatchSize == 0)
          {
            log.SetOffset = ++log.BatchOffset / config.SetSize;
            ctx.SaveChanges();
          }
        }
        // Reached only once the reader is exhausted.
        execution.Completed = true;
        log.Status = "Completed";
      }
      catch (Exception e)
      {
        log.Status = "Failed";
        log.StatusMessage = e.Message;
        throw;
      }
      finally
      {
        // Inserts already done stay in the output on failure, since no transaction wraps them.
        log.LastRun = DateTime.Now;
        ctx.SaveChanges();
      }
    }
  }
}
