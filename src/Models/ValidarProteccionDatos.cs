/*
 * Request body carrying just the email for both data-protection endpoints.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class ValidarProteccionDatos
    {
        [Key]
        public string? Email { get; set; }
    }
}
