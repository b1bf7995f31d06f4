/*
 * Pairs an email with a Boolean flag named Bandera.
 */
namespace ApiUsuarios.Models
{
    public class ActualizarProteccion
    {
        public string Email { get; set; }
        public Boolean Bandera { get; set; }
    }
}
