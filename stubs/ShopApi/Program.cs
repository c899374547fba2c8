// Stand-in for the shop's web API, written from what the app's pages send and read.
// Usage: dotnet run --project stubs/ShopApi -- 5080   (listens on http://127.0.0.1:5080)
ShopApi.ShopServer.Build(args.Length > 0 ? int.Parse(args[0]) : 5080).Run();
