/*
 * Builds the identity web API. It sets up controllers with API versioning, JWT bearer tokens
 * validated against the Jwt issuer, audience and key settings, and a SQLite IdmDbContext. Handlers
 * are registered as scoped, so each request gets one context shared by all of them. Before
 * serving, the database is created if absent.
 */
using System.Text;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using GALREVAN.Identity.DB.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration;
builder.Services.AddControllers();
builder.Services.AddApiVersioning().AddMvc();
builder.Services.AddAuthentication("Bearer").AddJwtBearer(options =>
{
    // Keeps claim names as written in the token, so "sub", "appId" and "permission" are found
    // unchanged.
    options.MapInboundClaims = false;
    options.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = settings["Jwt:Issuer"],
        ValidAudience = settings["Jwt:Audience"],
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["Jwt:Key"]))
    };
});
builder.Services.AddDbContext<IdmDbContext>(options => options.UseSqlite(settings.GetConnectionString("Identity")));
builder.Services.AddScoped<IHttpRequestHelper, HttpRequestHelper>();
builder.Services.AddScoped<ILogService, LogService>();
builder.Services.AddScoped<IUserRepository, UserRepository>();
builder.Services.AddScoped<IUserHandler, UserHandler>();
builder.Services.AddScoped<IRightMapUserHandler, RightMapUserHandler>();
builder.Services.AddScoped<IUserMapRoleHandler, UserMapRoleHandler>();
builder.Services.AddScoped<IIdentityEmail, IdentityEmail>();

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database does not exist yet.
    scope.ServiceProvider.GetRequiredService<IdmDbContext>().Database.EnsureCreated();
}

// Authentication must come first so that User is set before authorization and the filters read it.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();
