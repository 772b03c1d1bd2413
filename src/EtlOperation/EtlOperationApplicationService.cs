/*
 * Exposes ETL operations to callers through DTOs by wrapping EtlOperationService around one data
 * context, which is created lazily and then reused by every later call.
 */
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
        /// <summary>
        /// Setting this before any call makes both operations use the given context instead of a
        /// new EtlContext.
        /// </summary>
        public IDataContext EtlOperationCtx { get; set; }

        public EtlOperationApplicationService()
        {
            // Sets the culture of the constructing thread only; construction throws if the
            // AppCulture setting is missing or names an unknown culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(ConfigurationManager.AppSettings["AppCulture"]);
        }

        public ICollection<EtlOperationDto> GetActiveOperations()
        {
            // ToList runs the query and mapping at once, so callers get a filled collection.
            return new EtlOperationService(GetContext()).GetActiveOperations().Select(o => EtlOperationAdapter.ToDto(o)).ToList();
        }

        public void ExecuteOperation(EtlOperationDto operation, Func<IRow, object, RowOperation> rowOpFunc)
        {
            new EtlOperationService(GetContext()).ExecuteOperation(operation,rowOpFunc);
        }

        private IDataContext GetContext()
        {
            // The first call creates and stores the context.
            return EtlOperationCtx ?? (EtlOperationCtx = new Data.Context.EtlContext());
        }
    }
}
