/*
 * Lists all roles from the configured tblrol query. It also looks up the roles linked to one email
 * through sp_retornar_rol, answering 404 when that procedure returns no rows.
 */
using ApiUsuarios.Context;
using ApiUsuarios.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace ApiUsuarios.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class RolController : ControllerBase
    {
        private readonly ApplicationDbContext context;

        public RolController(ApplicationDbContext context)
        {
            this.context = context;
        }

        [HttpGet]

        public async Task<IEnumerable<TblRol>> get()
        {
            return await context.Set<TblRol>().ToListAsync();
        }

        /// <summary>
        /// The route is api/Rol/Pedidos. Because email is a simple type, it binds from the query
        /// string, as in Pedidos?email=value.
        /// </summary>
        [HttpGet("Pedidos")]
        public async Task<ActionResult<IEnumerable<RolUsuario>>> Get(string email)
        {
            try
            {
                // EF turns the plain email argument into a parameter named p0. Each returned row
                // needs email, Id_Rol and Nombre_Rol columns.
                var role = context.rolUsuarios.FromSqlRaw("EXEC sp_retornar_rol @p0", email).ToList();

                if (role == null || role.Count == 0)
                {
                    return NotFound();
                }

                return Ok(role);
            }
            catch (Exception ex)
            {
                return StatusCode(500, "Error interno del servidor: " + ex.Message);
            }
        }

    }
}
