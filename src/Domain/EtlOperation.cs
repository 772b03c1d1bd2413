/*
 * Entity classes for an ETL operation: its activation and validity dates, an owned configuration
 * naming the source query, column mappings and target table, and its executions, each holding
 * progress logs. Entity Framework saves and loads these through the context, and the service
 * writes new executions and logs into the collections.
 */
using System;
using System.Collections.Generic;

namespace VallaLio.Business.Etl.Domain.EtlContext
{
  public class EtlOperation
  {
    public int Id { get; set; }
    public string UniqueCode { get; set; }
    public string Name { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime? ActivatedDate { get; set; }
    public DateTime? DeactivatedDate { get; set; }
    public string DeactivatedNote { get; set; }
    public DateTime? FirstRun { get; set; }
    public int OperationStartDay { get; set; }
    public DateTime ValidSinceDate { get; set; }
    public DateTime? ValidToDate { get; set; }
    public EtlOperationConfig Config { get; set; }
    /// <summary>
    /// Starts empty, so a new execution can be added to a fresh operation without a null check.
    /// </summary>
    public ICollection<EtlOperationExecution> Executions { get; set; } = [];
  }

  public class EtlOperationConfig
  {
    public bool FullTable { get; set; }
    /// <summary>
    /// Rows read between progress saves; zero makes the service's modulo throw
    /// DivideByZeroException.
    /// </summary>
    public int BatchSize { get; set; }
    /// <summary>
    /// Batches per set: the service sets SetOffset to BatchOffset divided by this value.
    /// </summary>
    public int SetSize { get; set; }
    public string FromQuery { get; set; }
    public string InputConnStr { get; set; }
    /// <summary>
    /// Comma-separated source=target column pairs, for example Code=Sku,Price=Amount.
    /// </summary>
    public string Mappings { get; set; }
    public string OutputConnStr { get; set; }
    public string ToTable { get; set; }
    public bool DeleteFirst { get; set; }
    public string IdLimits { get; set; }
  }

  public class EtlOperationExecution
  {
    public int Id { get; set; }
    public bool Completed { get; set; }
    public ICollection<EtlOperationExecutionLog> Logs { get; set; } = [];
  }

  public class EtlOperationExecutionLog
  {
    public int Id { get; set; }
    /// <summary>
    /// Set by the service to Running, Completed or Failed.
    /// </summary>
    public string Status { get; set; }
    public string StatusMessage { get; set; }
    /// <summary>
    /// BatchOffset counts saved batches, RowOffset every row read, inserted or skipped.
    /// </summary>
    public int BatchOffset { get; set; }
    public int RowOffset { get; set; }
    public int SetOffset { get; set; }
    public DateTime? LastRun { get; set; }
  }
}
