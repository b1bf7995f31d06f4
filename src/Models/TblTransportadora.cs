/*
 * One row of the tbltransportadora SELECT set up in the context; property names match its three
 * columns.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class TblTransportadora
    {
        [Key]
        public Int32 Id_Transportadora { get; set;}
        public string? Nombre_Transportadora { get; set;}
        public DateTime Fecha_Creacion { get; set;}
    }
}
