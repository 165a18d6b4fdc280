using IxvoLio.Abp.LowCode.Entities;
using Microsoft.EntityFrameworkCore;

namespace IxvoLio.Abp.LowCode.EntityFrameworkCore
{
    /// <summary>
    /// The metadata of the user-defined tables: tables, their fields and the fields' data rules.
    /// </summary>
    public class LowCodeDbContext : DbContext
    {
        public LowCodeDbContext(DbContextOptions<LowCodeDbContext> options)
            : base(options)
        {
        }

        public DbSet<Table> Tables { get; set; }

        public DbSet<Field> Fields { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            // DataRules belong to their Field, so they load with it wherever fields are loaded.
            modelBuilder.Entity<Field>().OwnsMany(f => f.DataRules, rule => rule.HasKey("Id"));
        }
    }
}
