/*
 * Runs each operation the service lists as active, inserting every source row, then prints the
 * operation's name with the status and row offset of the last log of its last execution.
 */
#:project ../src/Etl.csproj
#:property AppConfig=App.config
#:property PublishAot=false
using VallaLio.Business.Etl.Data.Context;
using VallaLio.Business.Etl.Service.EtlContext;
using VallaLio.Seed.NLayer.Data;

var service = new EtlOperationApplicationService { EtlCtx = new EtlContext() };
foreach (var operation in service.GetActiveOperations())
{
  // The callback ignores its arguments and returns Insert, so no row is skipped.
  service.ExecuteOperation(operation, (row, op) => RowOperation.Insert);
  var log = service.GetActiveOperation(operation.UniqueCode).Executions.Last().Logs.Last();
  Console.WriteLine($"{operation.Name} {log.Status} {log.RowOffset}");
}
