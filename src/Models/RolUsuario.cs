/*
 * One row returned by sp_retornar_rol: email, role id and role name.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class RolUsuario
    {
        [Key]
        public string? email { get; set; }

        public Int32 Id_Rol { get; set;}
        
        public string? Nombre_Rol { get; set;}
    }
}
