/*
 * Creates a user by sending the seven fields of a TblUsuario body to spUsuarioInsert through
 * ExecuteSqlRawAsync. No rows are read back. Success is reported with a fixed message, and any
 * exception with a 500.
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
    public class CrearUsuarioController : ControllerBase
    {
        private readonly ApplicationDbContext context;

        public CrearUsuarioController(ApplicationDbContext context)
        {
            this.context = context;
        }

        [HttpPost]
        public async Task<ActionResult<int>> Post(TblUsuario tblUsuario)
        {
            try
            {

                SqlParameter param1 = new SqlParameter("@Nombre", SqlDbType.VarChar)
                {
                    Value = tblUsuario.Nombre
                };

                SqlParameter param2 = new SqlParameter("@Apellido", SqlDbType.VarChar)
                {
                    Value = tblUsuario.Apellido
                };
                SqlParameter param3 = new SqlParameter("@Email", SqlDbType.VarChar)
                {
                    Value = tblUsuario.Email
                };

                SqlParameter param4 = new SqlParameter("@Password", SqlDbType.VarChar)
                {
                    Value = tblUsuario.Password
                };

                // Idrol and IdTransportadora are non-nullable ints, so a body that omits them
                // sends 0 for each rather than NULL.
                SqlParameter param5 = new SqlParameter("@IdRol", SqlDbType.Int)
                {
                    Value = tblUsuario.Idrol
                };

                SqlParameter param6 = new SqlParameter("@IdTransportadora", SqlDbType.Int)
                {
                    Value = tblUsuario.IdTransportadora
                };

                SqlParameter param7 = new SqlParameter("@Placa", SqlDbType.VarChar)
                {
                    Value = tblUsuario.Placa
                };

                // Parameters bind by name in the EXEC text, so each @name must match one
                // SqlParameter. The row count this call returns is not used, and the success body
                // is an object with a single Message string.
                await context.Database.ExecuteSqlRawAsync("EXEC spUsuarioInsert @Nombre,@Apellido, @Email,@Password, @IdRol,@IdTransportadora,@Placa", param1, param2, param3, param4, param5, param6, param7);

                return Ok(new { Message = "Usuario Creado exitosamente" });
            }
            catch (Exception ex)
            {
                // The message of whatever exception the procedure or connection raises is appended
                // to this text and sent back with status 500.
                return StatusCode(500, "Error interno del servidor: " + ex.Message);
            }
        }
    }
}
