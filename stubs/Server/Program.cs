// Stand-in for the company's server: the two calls that the app makes, on a SQLite database made at start from
// seed.sql. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;

// The key that the app's App.Encrypt shares.
byte[] key = Encoding.UTF8.GetBytes("LocationConfirm clocking key 001");
string[] clockingFields = ["wandtime", "wandID", "buttonID", "direction", "latitude", "longitude", "geotime", "appid", "division"];

SqliteConnection db = new("Data Source=:memory:");
db.Open();
new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql")), db).ExecuteNonQuery();

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
WebApplication app = builder.Build();

// Runs the app's SQL (SQL Server's, whose + joins strings) and answers each row's fields joined by ":::", ended by ";;;".
app.MapGet("/GetSQLData", (string szSQL) =>
{
    StringBuilder rows = new();
    lock (db)
    {
        using SqliteDataReader reader = new SqliteCommand(Decrypt(szSQL).Replace("+", "||"), db).ExecuteReader();
        while (reader.Read())
            rows.Append(string.Join(":::", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue))).Append(";;;");
    }
    return rows.ToString();
});

// Stores a clocking and answers OK with bit 0 of the digit set when the phone's time is more than 5 minutes out.
app.MapGet("/MultiQRAndLocateDivision", (HttpRequest request) =>
{
    string[] values = [.. clockingFields.Select(field => Decrypt(request.Query[field].ToString())), request.Query["rotaid"].ToString()];
    lock (db)
    {
        SqliteCommand insert = new("insert into CLOCKINGS values (" + string.Join(", ", values.Select((_, n) => "$" + n)) + ")", db);
        for (int n = 0; n < values.Length; n++)
            insert.Parameters.AddWithValue("$" + n, values[n]);
        insert.ExecuteNonQuery();
    }
    Console.WriteLine("clocking: " + string.Join(", ", clockingFields.Append("rotaid").Zip(values, (field, value) => field + "=" + value)));
    return "OK" + (Math.Abs((DateTime.Now - DateTime.Parse(values[0])).TotalMinutes) > 5 ? 1 : 0);
});

app.Run();

// Undoes App.Encrypt: the IV leads the Base64 text (the query is already unescaped).
string Decrypt(string value)
{
    byte[] bytes = Convert.FromBase64String(value);
    using Aes aes = Aes.Create();
    aes.Key = key;
    return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], bytes[..16]));
}
