/*
 * Sets up the gRPC web host: every service call passes through a header interceptor, the
 * configuration service is always mapped, and the USB proxy services are mapped only when enabled.
 */
using Obrotec.Device.Proxy.Usb;
using Obrotec.Device.Proxy.Usb.Discovery;
using Obrotec.Device.Proxy.Usb.Transport;

namespace RalroTia.Services;

public class GrpcServerStartup
{
   public GrpcServerStartup(IConfiguration configuration)
   {
      Configuration = configuration;
   }

   public IConfiguration Configuration { get; }

   public static void ConfigureServices(IServiceCollection services)
   {
      services.AddGrpc(o =>
      {
         o.Interceptors.Add<GrpcServerHeaderInterceptor>();
      });
   }

   public static void Configure(IApplicationBuilder app, IWebHostEnvironment env)
   {
      if (env.IsDevelopment())
      {
         app.UseDeveloperExceptionPage();
      }
      // UseRouting has to run before UseEndpoints so that requests can reach the mapped services.
      app.UseRouting();

      app.UseEndpoints(endpoints =>
      {
         endpoints.MapGrpcService<GrpcServer>();

         // The flag is read once, when endpoints are built, so changing it later neither adds nor
         // removes these three services.
         if(Config.UsbDeviceProxyEnabled)
         {
            endpoints.MapGrpcService<UsbDiscoveryGrpcServerV1>();

            endpoints.MapGrpcService<UsbDeviceGrpcServerV1>();

            endpoints.MapGrpcService<HLinkProxyGrpcServerV1>();
         }

         // A plain GET on the root returns a text notice instead of a gRPC response.
         endpoints.MapGet("/", async context =>
         {
            await context.Response.WriteAsync("Communication with gRPC endpoints must be made through a gRPC client. To learn how to create a client, visit: https://go.microsoft.com/fwlink/?linkid=2086909");
         });
      });
   }
}
