/*
 * JSON body for a password change; all three strings may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class CambioClave
    {
        [Key]
        public string? Email { get; set;}
        public string? OldPassword { get; set;}
        public string? NewPassword { get; set;}
    }
}
