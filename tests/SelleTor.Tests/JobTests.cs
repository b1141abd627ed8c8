using System;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Front.SelleTor;
using Get.Front.SelleTor.Properties;
using Npgsql;
using Xunit;

// The plug-in keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelleTor.Tests
{
    /// <summary>
    /// Each job of the plug-in, run through the iikoFront stand-in against the local PostgreSQL.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// removes it again.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), $"selletor-{Guid.NewGuid():N}", "data");
        private readonly StringWriter _output = new StringWriter();
        private Host _host;
        /// <summary>
        /// Stays null unless the plug-in asks to be stopped; the host's shutdown handler passes 1
        /// here.
        /// </summary>
        private int? _exitCode;

        private string Start(Action configure = null)
        {
            // Checked before the old host is disposed, because after this line _host is never null
            // again.
            bool first = _host == null;
            _host?.Dispose();
            _host = new Host(_output, _data, code => _exitCode = code);
            // Drops the values an earlier configure set, so each start begins from the stored
            // settings and only this call's configure applies.
            Settings.Default.Reload();
            configure?.Invoke();
            string output = Output(_host.Start);
            // The table is emptied only on a test's first start, and only if the plug-in kept
            // running. A later Start simulates a restart and must keep the rows written before it,
            // such as the ones the first test counts.
            if (first && _exitCode == null)
                Query("DELETE FROM loyalty_coupons");
            return output;
        }

        private string Run(string line) => Output(() => _host.Execute(line));

        private string Output(Action action)
        {
            // Marks where the shared buffer ends, so the substring holds only what this action
            // wrote.
            int start = _output.GetStringBuilder().Length;
            action();
            return _output.ToString().Substring(start);
        }

        /// <summary>Runs the lines while the plug-in's database is a closed local port.</summary>
        private string WithDbDown(params string[] lines)
        {
            string database = SelleTorPlugin.DbConnectionString;
            SelleTorPlugin.DbConnectionString = "Host=localhost;Port=1;Username=postgres;Database=loyalty";
            // Concat enumerates the lazy Select before the next line restores the connection
            // string, so every line runs while the database is unreachable.
            string output = string.Concat(lines.Select(Run));
            SelleTorPlugin.DbConnectionString = database;
            return output;
        }

        private static object Query(string sql)
        {
            // Uses the settings' connection string rather than SelleTorPlugin.DbConnectionString,
            // so WithDbDown does not affect it.
            using var connection = new NpgsqlConnection(Settings.Default.DbConnectionsString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// PostgreSQL's count(*) is bigint, which Npgsql returns as long.
        /// </summary>
        private static long Rows(int orderNumber) => (long)Query($"SELECT count(*) FROM loyalty_coupons WHERE \"iikoOrderNumber\" = {orderNumber}");

        public void Dispose()
        {
            _host?.Dispose();
            // Deletes the selletor-<guid> folder above data, taking the plug-in's files with it.
            Directory.Delete(Path.GetDirectoryName(_data), true);
        }

        [Fact]
        public void Start_SendsTheCouponsQueuedWhileTheDbWasDown()
        {
            Assert.Contains("Плагин SelleTor успешно запущен", Start(() => Settings.Default["Restaurant"] = "Бургерная №1"));
            Assert.Contains("ApplicationName=Burgernaya №1", SelleTorPlugin.DbConnectionString);
            Assert.Equal("1: SelleTor: Выгрузить лотереи\n2: SelleTor: Проверить связь с БД\n", Run("menu").Replace("\r", ""));
            // With the database down, the cheque is still printed with its QR code, and the
            // cashier sees an error popup.
            string cheque = WithDbDown("order 1 800", "cheque 1");
            Assert.Contains("<qrcode", cheque);
            Assert.Contains("Error popup: Устраните проблему", cheque);

            // The restart sends the coupon queued in the data folder, so exactly one row for order
            // 1 appears with the configured restaurant name.
            Start();
            Assert.Equal(1, Rows(1));
            Assert.Equal("Бургерная №1", Query("SELECT \"nameRestoran\" FROM loyalty_coupons"));
        }

        [Fact]
        public void Start_WithNoCouponCondition_StopsThePlugin()
        {
            // With neither the sum rule nor the dish rule on, no order can qualify, and the
            // plug-in stops itself on start.
            string output = Start(() => {
                Settings.Default["CheckTotalSum"] = false;
                Settings.Default["CheckSpacialDish"] = false;
            });
            Assert.Contains("Error: Плагин остановлен.", output);
            Assert.Equal(1, _exitCode);
        }

        [Theory]
        [InlineData("Any", true, true)]
        [InlineData("Kiosk", false, true)]
        [InlineData("iikoFront", true, false)]
        [InlineData("Everything", true, true)]
        public void Start_RegistersTheHandlersOfTheOrdersTypes(string ordersTypes, bool cheque, bool kioskSends)
        {
            Start(() => Settings.Default["OrdersTypes"] = ordersTypes);
            Run("order 1 800");
            Run("order 2 800");
            // Orders 1 and 2 are kept apart, so Rows(2) counts only what the kiosk operation
            // saved.
            Assert.Equal(cheque, Run("cheque 1").Contains("<qrcode"));
            Assert.Equal(kioskSends, Run("kiosk 2").Contains("\"DataType\":\"Qr\""));
            Assert.Equal(kioskSends ? 1 : 0, Rows(2));
        }

        [Fact]
        public void Cheque_QualifyingOrder_GetsOneCouponPrintedAndSaved()
        {
            Start(() => Settings.Default["QrSize"] = "Large");
            Run("order 7 700");
            string cheque = Run("cheque 7");
            long number = (long)Query("SELECT \"couponNumber\" FROM loyalty_coupons WHERE \"iikoOrderNumber\" = 7");
            Assert.Contains("<f1>Номер чека для регистрации в розыгрыше</f1>", cheque);
            // The coupon number is printed in groups split by dashes; for example, 12345678…
            // appears as 1234-5678-.
            Assert.Contains($"<f1>{number.ToString()[..4]}-{number.ToString()[4..8]}-", cheque);
            Assert.Contains("<qrcode size=\"large\" correction=\"medium\">https://www.burgerhouse.example/contest</qrcode>", cheque);
            Assert.Contains("<f1>Пройти регистрацию необходимо на сайте burgerhouse.example</f1>", cheque);
            Assert.Equal(700m, Query("SELECT \"orderPrice\" FROM loyalty_coupons"));

            // A second cheque of the same order adds nothing and saves no second row.
            Assert.Contains("Nothing added after the cheque", Run("cheque 7"));
            Assert.Equal(1, Rows(7));
        }

        [Fact]
        public void Cheque_CouponRules_SumOrLotteryDish()
        {
            Start();
            // 699.99 is below the 700 that qualifies in the test above, and the Drink description
            // does not mark a lottery dish.
            Run("order 1 699.99 Cola:Drink");
            // ParseItem turns Margherita+Pepperoni into a CompoundItem and Burger:DoLottery into a
            // product with that description, and the order qualifies on the dish despite its sum
            // of 100.
            Run("order 2 100 Margherita+Pepperoni Burger:DoLottery");
            Run("delivery 3 900 +79001234567 Ivan Petrov");
            Assert.Contains("Nothing added after the cheque", Run("cheque 1"));
            Assert.Contains("<qrcode", Run("cheque 2"));
            Run("cheque 3");
            Assert.Equal(0, Rows(1));
            Assert.Equal(1, Rows(2));
            Assert.Equal("+79001234567 Ivan Petrov", Query("SELECT \"numberPhone\" || ' ' || \"fullName\" FROM loyalty_coupons WHERE \"iikoOrderNumber\" = 3"));

            // With only the dish rule left, even a sum of 5000 gets no coupon.
            Start(() => Settings.Default["CheckTotalSum"] = false);
            Run("order 4 5000");
            Assert.Contains("Nothing added after the cheque", Run("cheque 4"));
        }

        [Fact]
        public void Kiosk_QualifyingOrder_GetsPrintInfo_AndARequestWithoutOrderFails()
        {
            Start();
            Run("order 5 1000");
            string response = Run("kiosk 5");
            Assert.Contains("\"Success\":true,\"Params\":{\"Operation\":\"Print\",\"DataType\":\"Qr\",\"Data\":\"https://www.burgerhouse.example/contest\",\"Header\":\"Номер чека для регистрации в розыгрыше<br>", response);
            Assert.Contains("\"Footer\":\"<br>Пройти регистрацию необходимо на сайте burgerhouse.example\"", response);
            Assert.Equal(1, Rows(5));
            // A repeated request for the same order succeeds but carries no print data.
            Assert.Contains("{\"Success\":true,\"Params\":null", Run("kiosk 5"));

            // Kiosk with no number sends a request without orderId.
            Assert.Contains("{\"Success\":false,\"Params\":null,\"Exception\":{\"Message\":\"Parameter \\\"orderId\\\" don't has value.\"}}", Run("kiosk"));
        }

        [Fact]
        public void ResendButton_SendsTheQueue_OrSaysItIsEmpty_AndKeepsItWhenTheDbIsDown()
        {
            Start();
            // Button 1 is the queue upload, and button 2 is the connection check, as in the menu
            // asserted in the first test.
            Assert.Contains("Popup 'Лотерея': Очередь данных пуста.", Run("button 1"));
            WithDbDown("order 1 800", "kiosk 1");
            // The failed upload names the order and leaves the coupon queued for the next press.
            Assert.Contains("Error popup: Ошибка при выгрузке данных: Заказ #1 - ", WithDbDown("button 1"));
            Assert.Contains("Popup 'Лотерея': Выгрузка данных прошла успешно.", Run("button 1"));
            Assert.Equal(1, Rows(1));
            Assert.Contains("Очередь данных пуста.", Run("button 1"));
        }

        [Fact]
        public void CheckConnectionButton_ShowsWhetherTheDbAnswers()
        {
            Start();
            Assert.Contains("Popup 'Связь с базой данных': Соединение успешно установлено.", Run("button 2"));
            Assert.Contains("Error popup: ", WithDbDown("button 2"));
        }

        [Fact]
        public void SessionClosing_SendsTheQueue()
        {
            Start();
            WithDbDown("order 1 800", "cheque 1");
            Assert.Contains("[SelleTor] Notification: Выгрузка лотерей прошла успешно.", Run("close"));
            Assert.Equal(1, Rows(1));
        }

        [Fact]
        public void SessionOpening_ClearsTheSentAndGeneratedCoupons()
        {
            Start();
            Run("order 1 800");
            Run("cheque 1");
            Run("open");
            // Opening a session clears the record of coupons already given, so order 1 gets a
            // second coupon.
            Assert.Contains("<qrcode", Run("cheque 1"));
        }

        [Theory]
        [InlineData("storno 1")]
        [InlineData("delete 1")]
        public void StornoOrDelete_DropsTheQueuedCoupon(string command)
        {
            Start();
            WithDbDown("order 1 800", "cheque 1", command);
            // The coupon queued while the database was down is removed from the queue, so nothing
            // reaches the table.
            Assert.Contains("Очередь данных пуста.", Run("button 1"));
            Assert.Equal(0, Rows(1));
        }

        [Fact]
        public void Quit_ReleasesEverythingThePluginRegistered()
        {
            Start();
            // Quit makes Execute return false, which ends the Main loop.
            Assert.False(_host.Execute("quit"));
            // All four counts are zero and every subject is released, so the plug-in's Dispose
            // undid each registration it made.
            Assert.Equal("Plug-in stopped; still held: 0 buttons, 0 cheque processors, 0 external operations, notifications released\n",
                         Output(_host.Dispose).Replace("\r", ""));
        }
    }
}
