// Stand-in for the phone's MAUI platform: hosts the app in a console. The setting USER_TOKEN is
// what the sign-in (not in this code) leaves in secure storage; API_BASE_URL points the app at
// the shop's API.
Console.OutputEncoding = System.Text.Encoding.UTF8;
using var phone = new Phone.PhoneHost(Environment.GetEnvironmentVariable("USER_TOKEN"), Console.In, Console.Out);
phone.RunLoop();
