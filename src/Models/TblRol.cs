/*
 * One row of the tblrol SELECT configured in the context, keyed by id_rol.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class TblRol
    {
        [Key]
        public Int32 id_rol { get; set;}
        public string? Nombre_Rol { get; set;}
    }
} 
