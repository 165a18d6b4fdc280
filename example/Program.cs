/*
 * Drives the library end to end. Metadata goes in through LowCodeDbContext, and rows go through
 * IDataModelRepository, which addresses the table only by its Guid. Both services are resolved
 * from the application's root provider, and the application is disposed when the program ends.
 */
using IxvoLio.Abp.LowCode;
using IxvoLio.Abp.LowCode.Entities;
using IxvoLio.Abp.LowCode.EntityFrameworkCore;
using IxvoLio.Abp.LowCode.Enums;
using IxvoLio.Abp.LowCode.Repositories;
using Microsoft.Extensions.DependencyInjection;

// Starts on a new example.db, defines one table, builds it, writes two rows and reads them back.
File.Delete("example.db");
using var application = await LowCodeHost.StartAsync("Data Source=example.db");

var table = new Table { Id = Guid.NewGuid(), Code = "Book" };
// FieldType stores the enum's int value, the same number as FieldTypeProvider.Id, so String maps
// to the string provider and Number to the decimal one.
table.Fields.Add(new Field { Code = "Title", Name = "Title", FieldType = (int)FieldType.String, Size = 200, Published = true });
table.Fields.Add(new Field { Code = "Price", Name = "Price", FieldType = (int)FieldType.Number, Published = true });
var dbContext = application.ServiceProvider.GetRequiredService<LowCodeDbContext>();
dbContext.Tables.Add(table);
// The table must be saved first: TableRepository.GetBuildTableNameAsync(Guid) throws for an id
// that is not yet stored.
await dbContext.SaveChangesAsync();

var repository = application.ServiceProvider.GetRequiredService<IDataModelRepository>();
await repository.BuildTableAsync(table.Id);
await repository.InsertAsync(table.Id, new Dictionary<string, object> { ["Title"] = "Dune", ["Price"] = "9.5" });
await repository.InsertAsync(table.Id, new Dictionary<string, object> { ["Title"] = "Emma", ["Price"] = 12 });

// The names are upper-cased, as FieldExtension keys fields. ID is a system column from
// LowCodeConsts.ExtendFields, not a Book field.
var filter = new Filter { Fields = new[] { "ID", "TITLE", "PRICE" } };
filter.Orders.Add(new FieldOrder { Name = "TITLE", Order = OrderType.Asc });
foreach (var row in await repository.GetListAsync(table.Id, filter))
{
    Console.WriteLine(string.Join(", ", row.Select(x => $"{x.Key}={x.Value}")));
}
