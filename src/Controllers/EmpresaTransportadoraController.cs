/*
 * Serves GET api/EmpresaTransportadora, returning every row of the tbltransportadora query
 * configured in the context as a list.
 */
using ApiUsuarios.Context;
using ApiUsuarios.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Data.SqlClient;

namespace ApiUsuarios.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class EmpresaTransportadoraController : ControllerBase
    {

        private readonly ApplicationDbContext context;

        public EmpresaTransportadoraController(ApplicationDbContext context)
        {
            this.context = context;
        }

        [HttpGet]
        public async Task<IEnumerable<TblTransportadora>> get()
        {
            // There is no try block here, so a database error propagates to the ASP.NET Core
            // pipeline instead of becoming the custom 500 text.
            return await context.Set<TblTransportadora>().ToListAsync();
        }
    }
}
