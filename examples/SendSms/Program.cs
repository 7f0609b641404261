/*
 * Sends one SMS from the command line using the Aliyun service registered from configuration, then
 * prints the returned success flag and message.
 */
using System;
using DRALAVAN.Lib.Sms.Abstraction;
using DRALAVAN.Lib.Sms.Aliyun;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

HostApplicationBuilder builder = Host.CreateApplicationBuilder();
builder.Services.AddAliyunSmsService(builder.Configuration);
using IHost host = builder.Build();
using IServiceScope scope = host.Services.CreateScope();
AliyunSmsOptions options = scope.ServiceProvider.GetRequiredService<AliyunSmsOptions>();
IAsyncSmsService sms = scope.ServiceProvider.GetRequiredService<IAsyncSmsService>();
// args[0] is the phone number and args[1] the code; with fewer than two arguments this throws
// IndexOutOfRangeException.
var (success, message) = await sms.Send(new AliyunSmsDto(args[0], args[1], options.SignName, options.UserPhoneVerifySMSTemplateCode));
Console.WriteLine($"{success} {message}");
