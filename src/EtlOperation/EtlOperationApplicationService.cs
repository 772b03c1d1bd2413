using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using VallaLio.Business.Etl.Domain;
using VallaLio.Business.Etl.Data;
using VallaLio.Business.Etl.Data.Context;
using VallaLio.Business.Etl.Service.Etl;
using VallaLio.Seed.NLayer.Data;


namespace VallaLio.Business.Etl.Service.EtlOperation
{
    public class EtlOperationApplicationService : IEtlOperationApplicationService
    {
        public IDataContext EtlOperationCtx { get; set; }

        public EtlOperationApplicationService()
        {
            // Sets the culture of the calling thread only, and only when the service is
            // constructed; later work on other threads keeps its own culture. A missing
            // "AppCulture" setting makes the constructor throw, since CultureInfo rejects null.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(ConfigurationManager.AppSettings["AppCulture"]);
        }

        public ICollection<EtlOperationDto> GetActiveOperations()
        {
            // Materialises every level with ToList so the returned DTOs hold no deferred queries
            // against the shared context.
            return (from o in new EtlOperationService(GetContext()).GetActiveOperations()
                    select new EtlOperationDto()
                    {
                        Id = o.Id,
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
                    }).ToList();
        }

        /// <summary>
        /// rowOpFunc is handed through unchanged; it decides the RowOperation for each row.
        /// </summary>
        public void ExecuteOperation(EtlOperationDto operation, Func<IRow, object, RowOperation> rowOpFunc)
        {
            new EtlOperationService(GetContext()).ExecuteOperation(operation,rowOpFunc);
        }

        private IDataContext GetContext()
        {
            // Creates the context lazily on first use and caches it in the property, so every call
            // on this instance shares one context unless a caller assigned EtlOperationCtx
            // beforehand.
            return EtlOperationCtx ?? (EtlOperationCtx = new EtlContext());
        }
    }
}
