/*
 * Two POST actions share one body shape that holds only an email. The root route runs
 * sp_valida_proteccion_datos and returns Boolean results, while ActivarProteccion runs
 * sp_actualizar_proteccion_datos and returns string results. Both build the same VarChar
 * parameter, both return every row as a list, and both turn any exception into a 500 carrying its
 * message.
 */
using ApiUsuarios.Context;
using ApiUsuarios.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace ApiUsuarios.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ValidarProteccionDatosController : ControllerBase
    {
        private readonly ApplicationDbContext context;

        public ValidarProteccionDatosController(ApplicationDbContext context)
        {
            this.context = context;
        }

        [HttpPost]
        public async Task<ActionResult<List<ValidarProteccionResult>>> Post(ValidarProteccionDatos validarProteccionDatos)
        {
            try
            {

                SqlParameter param1 = new SqlParameter("@Email", SqlDbType.VarChar)
                {
                    Value = validarProteccionDatos.Email
                };


                // Each row must supply a respuesta column that converts to bool. An empty result
                // set gives an empty list with status 200.
                var resultado = await context.Set<ValidarProteccionResult>().FromSqlRaw("EXEC sp_valida_proteccion_datos @Email", param1).ToListAsync();

                return Ok(resultado);
            }
            catch (Exception ex) 
            { 
                return StatusCode (500, "Error interno del servidor: " + ex.Message);
            }
        }

        [HttpPost("ActivarProteccion")]
        public async Task<ActionResult<List<ActProteccionResult>>> Post1(ValidarProteccionDatos validarProteccionDatos)
        {
            try
            {

                SqlParameter param1 = new SqlParameter("@Email", SqlDbType.VarChar)
                {
                    Value = validarProteccionDatos.Email
                };


                // This follows the same pattern as Post, but respuesta is read as a string, so the
                // procedure's answer column must be text-compatible.
                var resultado = await context.Set<ActProteccionResult>().FromSqlRaw("EXEC sp_actualizar_proteccion_datos @Email", param1).ToListAsync();

                return Ok(resultado);
            }
            catch (Exception ex) 
            { 
                return StatusCode (500, "Error interno del servidor: " + ex.Message);
            }
        }
    }
}
