using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ApiUsuarios.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace ApiUsuarios.Tests
{
    // The API as Program.cs joins it, on the SQL Server stand-in loaded with the project's script.
    public class Api : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Port 0 lets the system pick a free port, which is read back from the listener. The
            // script path is relative, so ApiUsuarios.sql must be in the test's working directory.
            var port = ((IPEndPoint)SqlServer.Server.Start("ApiUsuarios.sql", 0).LocalEndpoint).Port;
            builder.UseSetting("ConnectionStrings:DefaultConnection", $"Server=localhost,{port};User Id=sa;Password=prueba;Encrypt=False");
        }
    }

    public class ApiTests(Api api) : IClassFixture<Api>
    {
        /// <summary>
        /// xUnit makes a new ApiTests for each test, so each test gets its own client, but all of
        /// them reach the same shared Api and database.
        /// </summary>
        readonly HttpClient client = api.CreateClient();

        /// <summary>
        /// Only the email varies between calls, because the duplicate test depends on the same
        /// email being sent twice.
        /// </summary>
        static TblUsuario Usuario(string email) => new()
        {
            Nombre = "Ana", Apellido = "Gomez", Email = email, Password = "clave1", Idrol = 2, IdTransportadora = 1, Placa = "ABC123"
        };

        /// <summary>
        /// These endpoints answer with a JSON array that holds one object; Single fails the test if
        /// the array is empty or holds more than one.
        /// </summary>
        async Task<T> Post<T>(string url, object body) =>
            (await (await client.PostAsJsonAsync(url, body)).Content.ReadFromJsonAsync<T[]>())!.Single();

        [Fact]
        public async Task Swagger_lists_the_seven_operations()
        {
            using var swagger = JsonDocument.Parse(await client.GetStringAsync("/swagger/v1/swagger.json"));
            // Each path maps HTTP methods to operations, so summing the methods under every path
            // counts the operations.
            Assert.Equal(7, swagger.RootElement.GetProperty("paths").EnumerateObject().Sum(path => path.Value.EnumerateObject().Count()));
        }

        [Fact]
        public async Task Lists_roles_and_transport_companies()
        {
            var roles = await client.GetFromJsonAsync<TblRol[]>("api/Rol");
            Assert.Equal(new[] { "Administrador", "Conductor", "Cliente" }, roles!.Select(r => r.Nombre_Rol));
            var empresas = await client.GetFromJsonAsync<TblTransportadora[]>("api/EmpresaTransportadora");
            Assert.Equal(2, empresas!.Length);
            // A default DateTime here would mean the datetime column was not read back.
            Assert.All(empresas, e => Assert.NotEqual(default, e.Fecha_Creacion));
        }

        [Fact]
        public async Task Creates_a_user_finds_its_role_and_refuses_the_same_email()
        {
            var creado = await client.PostAsJsonAsync("api/CrearUsuario", Usuario("ana@correo.co"));
            Assert.Contains("Usuario Creado exitosamente", await creado.Content.ReadAsStringAsync());
            var rol = (await client.GetFromJsonAsync<RolUsuario[]>("api/Rol/Pedidos?email=ana@correo.co"))!.Single();
            Assert.Equal((2, "Conductor"), (rol.Id_Rol, rol.Nombre_Rol));

            var repetido = await client.PostAsJsonAsync("api/CrearUsuario", Usuario("ana@correo.co"));
            // The second create with the same email is refused, and the refusal reaches the client
            // as a 500.
            Assert.Equal(HttpStatusCode.InternalServerError, repetido.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/Rol/Pedidos?email=nadie@correo.co")).StatusCode);
        }

        [Fact]
        public async Task Changes_a_password_only_with_the_old_one()
        {
            await client.PostAsJsonAsync("api/CrearUsuario", Usuario("luis@correo.co"));
            var cambio = new CambioClave { Email = "luis@correo.co", OldPassword = "clave1", NewPassword = "clave2" };
            Assert.Equal("Contraseña actualizada", (await Post<CambioPasswordResult>("api/CambioPassword", cambio)).respuesta);
            // Sending the same request again must fail, because "clave1" no longer matches after
            // the first change.
            Assert.Equal("Email o contraseña incorrectos", (await Post<CambioPasswordResult>("api/CambioPassword", cambio)).respuesta);
        }

        [Fact]
        public async Task Activates_data_protection()
        {
            await client.PostAsJsonAsync("api/CrearUsuario", Usuario("eva@correo.co"));
            var datos = new ValidarProteccionDatos { Email = "eva@correo.co" };
            // Protection is reported as inactive before the activation call and active after it.
            Assert.False((await Post<ValidarProteccionResult>("api/ValidarProteccionDatos", datos)).respuesta);
            Assert.Equal("Protección de datos activada", (await Post<ActProteccionResult>("api/ValidarProteccionDatos/ActivarProteccion", datos)).respuesta);
            Assert.True((await Post<ValidarProteccionResult>("api/ValidarProteccionDatos", datos)).respuesta);
        }
    }
}
