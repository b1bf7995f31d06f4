/*
 * Holds one respuesta text row returned by sp_actualizar_proteccion_datos.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class ActProteccionResult
    {
        [Key]
        public string respuesta { get; set; } 
    }
}
