/*
 * Exposes the EF Core entity types the controllers read from. Two are mapped to fixed SELECT
 * statements; the rest receive rows from stored procedure calls made with FromSqlRaw, so their
 * properties must match the columns those procedures return.
 */
using ApiUsuarios.Models;
using Microsoft.EntityFrameworkCore;

namespace ApiUsuarios.Context
{
    public class ApplicationDbContext : DbContext
    {


        public DbSet<TblRol> tblRol { get; set; }
        public DbSet<CambioClave> cambioClave { get; set; }
        public DbSet<CambioPasswordResult> cambioPasswordResults { get; set; }

        public DbSet<ValidarProteccionDatos> validarProteccionDatos { get; set; }
        public DbSet<ValidarProteccionResult> validarProteccionResults { get; set; }
        public DbSet<ActProteccionResult> actProteccionResults { get; set; }

        public DbSet<TblTransportadora> tblTransportadoras { get; set;}

       public DbSet<RolUsuario> rolUsuarios { get; set;}

        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
        : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // ToSqlQuery makes every query on this type run over this SELECT instead of a table,
            // so the selected column names must match the property names.
            modelBuilder.Entity<TblRol>().ToSqlQuery("select id_rol, Nombre_Rol from tblrol");
            modelBuilder.Entity<TblTransportadora>().ToSqlQuery("select Id_Transportadora, Nombre_Transportadora, Fecha_Creacion from tbltransportadora");
        }
    }
}
