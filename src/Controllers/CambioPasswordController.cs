/*
 * Takes an email with old and new passwords from a JSON body and passes them as VarChar parameters
 * to spUsuarioSetPassword. It returns every row the procedure yields, each mapped to a
 * CambioPasswordResult holding one respuesta string.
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
    public class CambioPasswordController : ControllerBase
    {
        private readonly ApplicationDbContext context;

        public CambioPasswordController(ApplicationDbContext context)
        {
            this.context = context;
        }

        [HttpPost]
        public async Task<ActionResult<List<CambioPasswordResult>>> Post(CambioClave cambioClave)
        {
            try
            {

                SqlParameter param1 = new SqlParameter("@Email", SqlDbType.VarChar)
                {
                    Value = cambioClave.Email
                };

                SqlParameter param2 = new SqlParameter("@OldPassword", SqlDbType.VarChar)
                {
                    Value = cambioClave.OldPassword
                };

                SqlParameter param3 = new SqlParameter("@NewPassword", SqlDbType.VarChar)
                {
                    Value = cambioClave.NewPassword
                };

                // The procedure's result must include a respuesta column. Any number of rows,
                // including none, comes back as a list with status 200.
                var resultado = await context.Set<CambioPasswordResult>().FromSqlRaw("EXEC spUsuarioSetPassword @Email,@OldPassword, @NewPassword", param1, param2, param3).ToListAsync();

                return Ok(resultado);
            }
            catch (Exception ex) 
            { 
                // Any failure, including a result column that does not match, becomes a 500 whose
                // body is this text followed by the exception message.
                return StatusCode (500, "Error interno del servidor: " + ex.Message);
            }
        }
    }
}
