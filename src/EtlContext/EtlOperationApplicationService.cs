/*
 * Exposes ETL operations to callers as DTOs. Each method builds a new EtlOperationService over the
 * EtlCtx data context and converts domain operations through EtlOperationAdapter. EtlCtx has no
 * default here, so it is assigned through its public setter after construction.
 */
using VallaLio.Business.Etl.Service.Etl;
using VallaLio.Business.Etl.Domain.EtlContext;
using VallaLio.Seed.NLayer.Data;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace VallaLio.Business.Etl.Service.EtlContext
{
  public class EtlOperationApplicationService : IEtlOperationApplicationService
  {
    public EtlOperationApplicationService()
    {
      // This sets the culture of the whole calling thread from the AppCulture setting; a missing
      // or unknown culture name makes the constructor throw.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(ConfigurationManager.AppSettings["AppCulture"]);
    }

    public IDataContext EtlCtx { get; set; }

    /// <summary>
    /// Get a list with only the active operations.
    /// </summary>
    public ICollection<EtlOperationDto> GetActiveOperations()
    {
      // ToList runs the query now, so the caller gets a finished collection rather than a deferred
      // one.
      return new EtlOperationService(EtlCtx).GetActiveOperations().Select(o => EtlOperationAdapter.ToDto(o)).ToList();
    }

    public EtlOperationDto GetActiveOperation(string uniqueCode)
    {
      var operation = new EtlOperationService(EtlCtx).GetActiveOperation(uniqueCode);
      // When the service finds no operation, null is returned instead of being passed to the
      // adapter.
      if (operation == null) { return null; }
      return EtlOperationAdapter.ToDto(operation);
    }

    public void ExecuteOperation(EtlOperationDto operation, System.Func<IRow, object, RowOperation> rowOpFunc)
    {
      // The DTO and row callback are handed unchanged to the domain service.
      new EtlOperationService(EtlCtx).ExecuteOperation(operation, rowOpFunc);
    }
  }
}
