/*
 * Request body for user creation; each property feeds the matching spUsuarioInsert parameter, and
 * omitted ints bind as 0.
 */
namespace ApiUsuarios.Models
{
    public class TblUsuario
    {
        public string? Nombre { get; set; }
        public string? Apellido { get; set; }
        public string? Email { get; set; }
        public string? Password { get; set; }
        public Int32 Idrol { get; set; }
        public Int32 IdTransportadora { get; set; }
        public string? Placa { get; set; }
    }     
}
