/*
 * Declares the service contract and detached copies of the operation entities, plus a static
 * adapter that builds them. ToDto copies each field of an operation, its owned configuration and
 * every loaded execution with its logs into new objects and lists. Edits to a DTO therefore do not
 * change the entity, while the service still reads connection strings, query and mappings from the
 * DTO it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Etl.Service.Etl
{
  /// <summary>
  /// Contract for listing active operations and running one, where a callback receives each source
  /// row and the operation as an object and answers Insert or Skip.
  /// </summary>
  public interface IEtlOperationApplicationService
  {
    ICollection<EtlOperationDto> GetActiveOperations();
    void ExecuteOperation(EtlOperationDto operation, Func<IRow, object, RowOperation> rowOpFunc);
  }

  /// <summary>
  /// Copy of an operation built by ToDto; unlike the entity, Executions has no initializer and
  /// stays null when the source collection was null.
  /// </summary>
  public class EtlOperationDto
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
    public EtlOperationConfigDto Config { get; set; }
    public ICollection<EtlOperationExecutionDto> Executions { get; set; }
  }

  public class EtlOperationConfigDto
  {
    public bool FullTable { get; set; }
    public int BatchSize { get; set; }
    public int SetSize { get; set; }
    public string FromQuery { get; set; }
    public string InputConnStr { get; set; }
    public string Mappings { get; set; }
    public string OutputConnStr { get; set; }
    public string ToTable { get; set; }
    public bool DeleteFirst { get; set; }
    public string IdLimits { get; set; }
  }

  /// <summary>
  /// Has no Id field, so ToDto drops each execution's Id.
  /// </summary>
  public class EtlOperationExecutionDto
  {
    public bool Completed { get; set; }
    public ICollection<EtlOperationExecutionLogDto> Logs { get; set; }
  }

  public class EtlOperationExecutionLogDto
  {
    public int Id { get; set; }
    public string Status { get; set; }
    public string StatusMessage { get; set; }
    public int BatchOffset { get; set; }
    public int RowOffset { get; set; }
    public int SetOffset { get; set; }
    public DateTime? LastRun { get; set; }
  }

  public static class EtlOperationAdapter
  {
    /// <summary>
    /// Reads o's members directly, so o must not be null; only executions and logs already loaded
    /// into the entity are copied.
    /// </summary>
    public static EtlOperationDto ToDto(Domain.EtlContext.EtlOperation o)
    {
      // A null Config, Executions or Logs gives null in the DTO, not an empty object or list;
      // ToList makes the copied lists independent of the entity's collections.
      return new EtlOperationDto()
      {
        Id = o.Id,
        UniqueCode = o.UniqueCode,
        ActivatedDate = o.ActivatedDate,
        Config = (o.Config != null) ? new EtlOperationConfigDto()
        {
          FullTable = o.Config.FullTable,
          BatchSize = o.Config.BatchSize,
          SetSize = o.Config.SetSize,
          FromQuery = o.Config.FromQuery,
          InputConnStr = o.Config.InputConnStr,
          Mappings = o.Config.Mappings,
          OutputConnStr = o.Config.OutputConnStr,
          ToTable = o.Config.ToTable,
          DeleteFirst = o.Config.DeleteFirst,
          IdLimits=o.Config.IdLimits
        } : null,
        CreatedDate = o.CreatedDate,
        DeactivatedDate = o.DeactivatedDate,
        DeactivatedNote = o.DeactivatedNote,
        FirstRun = o.FirstRun,
        Name = o.Name,
        OperationStartDay = o.OperationStartDay,
        ValidSinceDate = o.ValidSinceDate,
        ValidToDate = o.ValidToDate,
        Executions = o.Executions?.Select(e => new EtlOperationExecutionDto()
        {
          Completed = e.Completed,
          Logs = e.Logs?.Select(l => new EtlOperationExecutionLogDto()
          {
            Id = l.Id,
            Status = l.Status,
            StatusMessage = l.StatusMessage,
            BatchOffset = l.BatchOffset,
            RowOffset = l.RowOffset,
            LastRun = l.LastRun,
            SetOffset = l.SetOffset
          }).ToList()
        }).ToList()
      };
    }
  }
}
