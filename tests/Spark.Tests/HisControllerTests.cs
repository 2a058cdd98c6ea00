/*
 * Tests the HIS controller against the SQLite file behind its database connection string. Helpers
 * open that file, insert departments and bookings with bound parameters, and count a patient's
 * bookings. The tests cover the examinations report's range and error shape and the login's
 * refusal of an empty name. They check that cancelling an appointment deletes the patient's
 * bookings of that day unless one has done 1, and that neither endpoint leaves the file open.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using FendavexDatabases;
using MDB;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Spark.Tests
{
    public class HisControllerTests
    {
        private static readonly Random random = new Random();

        // The HIS database file, with its schema.
        private static SqliteConnection His()
        {
            // The MDB connection is opened and disposed at once. Only after that does a raw SQLite
            // connection open the file at the path SqlServerConnection gives for the same
            // connection string.
            var connectionString = new Database("").ConnectionString;
            using (var his = new MDBConnection(connectionString)) his.Open();
            var connection = new SqliteConnection("Data Source=" + new SqlServer.SqlServerConnection(connectionString).FilePath);
            connection.Open();
            // The caller owns the open connection and must dispose it.
            return connection;
        }

        // Runs sql on the HIS database with values bound as @p0, @p1, ...
        private static object Execute(string sql, params object[] values)
        {
            using (var connection = His())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Values are bound in order as @p0, @p1, ..., matching the names used in the sql.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                // Answers the first column of the first row. Count casts it to long because SQLite
                // answers count(*) as a 64-bit integer.
                return command.ExecuteScalar();
            }
        }

        private static long Count(string mabn) => (long)Execute("select count(*) from p_benhandt where mabn = @p0", mabn);

        /// <summary>
        /// A random id and a Guid-based name give each test a department of its own, which the
        /// report rows are then filtered by.
        /// </summary>
        private static (int Id, string Name) Khoa()
        {
            var id = random.Next(1, int.MaxValue);
            var name = "Khoa " + Guid.NewGuid().ToString("N");
            Execute("insert into p_dmkhoaphongbenhvien (idkhoaphong, tenkhoaphong) values (@p0, @p1)", id, name);
            return (id, name);
        }

        /// <summary>
        /// maql is random.Next() times 1000 plus 0 to 999, computed as long: 2,000,000,000 × 1000
        /// would overflow int. mmyy is the booking's month followed by the two-digit year.
        /// </summary>
        private static void Booking(string mabn, int idkhoaphong, DateTime ngay, int loaiba, int done) =>
            Execute("insert into p_benhandt (maql, mabn, ngay, idkhoaphong, mmyy, loaiba, done) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                (long)random.Next() * 1000 + random.Next(1000), mabn, ngay, idkhoaphong, ngay.ToString("MMyy"), loaiba, done);

        [Fact]
        public void GetDSKham_AnswersTheExaminationsOfTheRange()
        {
            var khoa = Khoa();
            // The expected 2 rows are BN1 and BN2. BN1 is late on the first day and BN2 has done 1
            // on the second, so both days count in full and done does not filter. BN3, at midnight
            // after the range, and BN4, with loaiba 0, are left out.
            Booking("BN1", khoa.Id, new DateTime(2031, 3, 31, 23, 0, 0), 3, 0);
            Booking("BN2", khoa.Id, new DateTime(2031, 4, 1, 8, 30, 0), 3, 1);
            Booking("BN3", khoa.Id, new DateTime(2031, 4, 2, 0, 0, 0), 3, 0);
            Booking("BN4", khoa.Id, new DateTime(2031, 4, 1, 9, 0, 0), 0, 0);

            var answer = Api.Get("api/HIS/GetDSKham?TuNgay=31/03/2031&DenNgay=01/04/2031");

            Assert.True((bool)answer["Success"]);
            var rows = answer["Data"].Where(r => (string)r["tenkhoaphong"] == khoa.Name).ToList();
            Assert.Equal(2, rows.Count);

            // The first day of the second month, 31, does not exist, so parsing fails; the error
            // carries DateTime's message and a null StackTraceString.
            var bad = Api.Get("api/HIS/GetDSKham?TuNgay=31/02/2031&DenNgay=01/04/2031");
            Assert.False((bool)bad["Success"]);
            Assert.Equal("String was not recognized as a valid DateTime.", (string)bad["Error"]["Message"]);
            Assert.Equal(JTokenType.Null, bad["Error"]["StackTraceString"].Type);
        }

        [Fact]
        public void Login_AnswersSuccessForAFilledPairOnly()
        {
            // Any non-empty user name with a password is answered with success.
            Assert.True((bool)Api.Get("api/HIS/Login?UserName=bs1&Password=x")["Success"]);
            var empty = Api.Get("api/HIS/Login?UserName=&Password=x");
            Assert.False((bool)empty["Success"]);
            Assert.Equal("UserName is null", (string)empty["Error"]["Message"]);
        }

        /// <summary>
        /// Posts a FHIR-shaped Patient identified by mabn, a Location identified by the department
        /// id, and a cancelled Appointment starting at ngay, with the credentials in the query
        /// string.
        /// </summary>
        private static JToken SaveDatLich(string mabn, int idkhoaphong, string ngay)
        {
            var body = new JObject
            {
                ["patient"] = JObject.FromObject(new { resourceType = "Patient", identifier = new[] { new { value = mabn } }, name = new[] { new { family = "Nguyễn", given = new[] { "An" } } }, birthDate = "1990-01-01", gender = "male" }),
                ["location"] = JObject.FromObject(new { resourceType = "Location", identifier = new[] { new { value = idkhoaphong.ToString() } } }),
                ["appointment"] = JObject.FromObject(new { resourceType = "Appointment", status = "cancelled", requestedPeriod = new[] { new { start = ngay } } }),
            };
            var response = Api.Send(HttpMethod.Post, "api/HIS/SaveDatLich?TenDangNhap=bs1&MatKhau=x", new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SaveDatLich_CancelDeletesTheUnhandledBookingsOnly()
        {
            var khoa = Khoa();
            var mabn = Guid.NewGuid().ToString("N").Substring(0, 20);
            var day = new DateTime(2032, 5, 4);
            // All three of this day's bookings have done 0 or 7, and all three go: the 08:30 one
            // as well, although the start sent below is midnight with a +07:00 offset.
            Booking(mabn, khoa.Id, day, 0, 0);
            Booking(mabn, khoa.Id, day, 0, 7);
            Booking(mabn, khoa.Id, day.AddHours(8.5), 0, 0);

            var answer = SaveDatLich(mabn, khoa.Id, "2032-05-04T00:00:00+07:00");

            Assert.True((bool)answer["Success"]);
            Assert.Equal("3 dòng đã được hủy", (string)answer["Data"]);
            Assert.Equal(0, Count(mabn));

            var handled = Guid.NewGuid().ToString("N").Substring(0, 20);
            // A booking with done 1 makes the cancel fail with the message below and leaves the
            // row in place; here the start is a plain date.
            Booking(handled, khoa.Id, day, 0, 1);
            answer = SaveDatLich(handled, khoa.Id, "2032-05-04");
            Assert.False((bool)answer["Success"]);
            Assert.Equal("Bệnh nhân đã được xử trí khám", (string)answer["Error"]["Message"]);
            Assert.Equal(1, Count(handled));
        }

        /// <summary>
        /// readlink comes from libc, so this check works only where /proc/self/fd exists.
        /// </summary>
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        // The descriptors this process holds open on the HIS database file.
        private static int OpenFiles()
        {
            var file = Path.GetFileName(new SqlServer.SqlServerConnection(new Database("").ConnectionString).FilePath);
            var buffer = new byte[4096];
            // Each entry in /proc/self/fd is a link to a file this process holds open. readlink
            // writes the target without a terminating null and answers its length, or -1 on
            // failure, and only the file names are compared.
            return Directory.GetFiles("/proc/self/fd").Count(fd =>
            {
                int length = readlink(fd, buffer, buffer.Length);
                return length > 0 && Path.GetFileName(Encoding.UTF8.GetString(buffer, 0, length)) == file;
            });
        }

        [Fact]
        public void GetDSKham_AndSaveDatLich_CloseTheirConnections()
        {
            // The ranges and ids need not match any data; the calls only have to open and use the
            // file.
            Api.Get("api/HIS/GetDSKham?TuNgay=01/01/2031&DenNgay=01/01/2031");
            SaveDatLich("BN0", 1, "2031-01-01");
            // Closes the pooled connections; one still in use stays open.
            SqliteConnection.ClearAllPools();
            Assert.Equal(0, OpenFiles());
        }
    }
}
