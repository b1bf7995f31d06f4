/*
 * Holds one respuesta text row returned by spUsuarioSetPassword.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class CambioPasswordResult
    {
        [Key]
        public string respuesta { get; set; } 
    }
}
