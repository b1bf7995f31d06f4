/*
 * Holds one Boolean respuesta row returned by sp_valida_proteccion_datos.
 */
using System.ComponentModel.DataAnnotations;

namespace ApiUsuarios.Models
{
    public class ValidarProteccionResult
    {
        [Key]
        public Boolean respuesta { get; set; } 
    }
}
