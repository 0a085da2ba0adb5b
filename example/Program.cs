// Starts the Garsaza app on the phone stand-in: `dotnet run --project example -- [--data DIR] [key=value ...]`.
return AndroidPhone.Phone.Run(typeof(Garsaza.Droid.MainApplication).Assembly, args);
