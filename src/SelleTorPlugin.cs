/*
 * Plug-in entry point for the front office. The constructor opens a local database file in the
 * plugin data folder, creates the LotteryHandler, subscribes to session and order notifications
 * and adds two menu buttons, keeping every registration in one list that Dispose releases.
 * SetConfigSettings then copies application settings into static fields (connection string, QR
 * size and correction, minimal sum) and registers the order handlers chosen by the order type
 * setting. Session closing and the resend button resend stored coupon info, session opening clears
 * it, and deleted or storned orders drop their coupon. Any startup exception shuts the plugin
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Get.Common.Cache;
using Get.Front.SelleTor.Models;
using Get.Front.SelleTor.Models.Handlers;
using Get.Front.SelleTor.Models.Helpers;
using Get.Front.SelleTor.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Get.Front.SelleTor {
    /// <summary>
    /// The main class of the plug-in. 
    /// The front office instantiates the class when it starts.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class SelleTorPlugin : IFrontPlugin, IDisposable {
        /// <summary>
        /// Local store built from the plugin data directory and handed to LotteryHandler.
        /// </summary>
        private readonly DataBase _database;

        /// <summary>
        /// Handlers, notification subscriptions and menu buttons added by the constructor and by
        /// SetConfigSettings; Dispose walks this list in order.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;

        /// <summary>
        /// Static and assigned inside the subscription list initializer, so it is null until the
        /// constructor reaches that point.
        /// </summary>
        internal static LotteryHandler LotteryHandler;
        public const string PluginName = nameof(SelleTor);

        /// <summary>
        /// Default kept when the configured size is not one of the accepted values.
        /// </summary>
        public static string QrSize = "small";

        /// <summary>
        /// Default kept when the configured correction is not one of the accepted values.
        /// </summary>
        public static string QrCorrection = "medium";

        /// <summary>
        /// Built by SetConfigSettings as the configured string plus an ApplicationName part;
        /// PostgresDBContext.GetContext reads it, so it must be set before any context is created.
        /// </summary>
        public static string DbConnectionString;

        /// <summary>
        /// Stays 1 unless CheckTotalSum is on and the configured value is above 1.
        /// </summary>
        public static decimal MinimalSum = 1;

        /// <summary>
        /// A plug-in constructor
        /// </summary>
        public SelleTorPlugin() {
            // Attached before the try so that exceptions from later steps, including unobserved
            // task failures, still reach the log.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            try {
                string pluginPath = PluginContext.Integration.GetDataStorageDirectoryPath();
                _database = new DataBase($@"{pluginPath}\FranklinsBurger.db");
                
                // The assignment inside the initializer sets the static field and adds the same
                // instance to the list so Dispose releases it.
                _subscriptions = new List<IDisposable> {
                    (LotteryHandler = new LotteryHandler(_database)),
                    PluginContext.Notifications.CafeSessionOpening.Subscribe(CafeSessionOpening),
                    PluginContext.Notifications.CafeSessionClosing.Subscribe(CafeSessionClosing),
                    PluginContext.Notifications.OrderStorned.Subscribe(OrderStorned),
                    PluginContext.Notifications.BeforeDeleteOrder.Subscribe(BeforeDeleteOrder),
                    PluginContext.Operations.AddButtonToPluginsMenu($"{nameof(SelleTor)}: Выгрузить лотереи", ButtonLotteryResend),
                    PluginContext.Operations.AddButtonToPluginsMenu($"{nameof(SelleTor)}: Проверить связь с БД", CheckConnection)
                };

                // Must run after the list exists because it appends order handlers to it; its
                // exception when neither coupon check is enabled falls into the catch below and
                // stops the plugin.
                SetConfigSettings();

                PluginContext.Operations.AddNotificationMessage($@"Плагин {nameof(SelleTor)} успешно запущен", PluginName);
                // A failed connection test does not stop the plugin; it only skips CheckEndResend.
                if (AddDbConnection(out _)) {
                    LotteryHandler.CheckEndResend();
                }
            } catch (Exception ex) {
                // Prefers the inner exception's message, when there is one, for both the error
                // shown and the shutdown reason.
                var message = ex.InnerException is null ? ex.Message : ex.InnerException.Message;
                PluginContext.Operations.AddErrorMessage($"Плагин остановлен.\n{message}", PluginName);
                PluginContext.Shutdown(message);
            }
        }

        /// <summary>
        /// Menu button action: shows a success popup, or the message returned by AddDbConnection as
        /// an error popup.
        /// </summary>
        private void CheckConnection((IViewManager, IReceiptPrinter) tuple) {
            if (AddDbConnection(out var message)) {
                tuple.Item1.ShowOkPopup("Связь с базой данных","Соединение успешно установлено.");
            } else {
                tuple.Item1.ShowErrorPopup(message);
            }
        }

        /// <summary>
        /// Tests PostgreSQL by creating a context and reading all lotteries; returns true on
        /// success, otherwise false with the inner or outer exception message in errorMessage and
        /// an error notification. The finally block disposes the context in both cases.
        /// </summary>
        private bool AddDbConnection(out string errorMessage) {
            errorMessage = string.Empty;
            PostgresDBContext context = null;
            try {
                PluginContext.Log.Info("Try to connect to the DB...");
                // The password value is masked case-insensitively before logging, e.g.
                // "Password=abc;Host=h" is logged as "Password=***;Host=h".
                PluginContext.Log.Info($"DbConnectionString: {Regex.Replace(DbConnectionString ?? string.Empty, @"Password=[^;]*", "Password=***", RegexOptions.IgnoreCase)}");
                context = PostgresDBContext.GetContext();
                // Any connection or query error here is the failure signal caught below.
                context.GetLottaries();
                PluginContext.Log.Info("Connected successfully.");
                return true;
            } catch (Exception e) {
                PluginContext.Log.Error($"{e}");
                errorMessage = e.InnerException is null ? e.Message : e.InnerException.Message;
                PluginContext.Operations.AddErrorMessage($"Не удалось подключиться к основной базе данных. Инф о лотереях будут сохранятся в локальную базу данных:\n {errorMessage}", PluginName);
                return false;
            } finally {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Reads the settings once at startup into the static fields and registers order handlers
        /// in _subscriptions; throws when neither CheckTotalSum nor CheckSpacialDish is enabled.
        /// </summary>
        private void SetConfigSettings() {
            //Ресторан
            var restaurant = Settings.Default.Restaurant ?? "";
            // Names longer than 64 characters are cut to the first 60 plus "...", so a
            // 70-character name becomes 63 characters.
            if (restaurant.Length > 64)
                restaurant = $"{restaurant.Substring(0, 60)}...";
            restaurant = restaurant.TranslateToEnName();

            //Подключение к БД
            DbConnectionString = $"{Settings.Default.DbConnectionsString};ApplicationName={restaurant}";

            //Обработка Order Type
            PluginContext.Log.Info("Check order types to generate QR...");
            // Case-insensitive: "Kiosk" registers only the ExternalOperationsHandler with its
            // default argument, "iikoFront" passes false to it and adds the cheque processor, and
            // "Any" or any unrecognized value registers both with defaults.
            switch (Settings.Default.OrdersTypes.ToLower()) {
                case "kiosk":
                    _subscriptions.Add(new ExternalOperationsHandler());
                    PluginContext.Log.Warn("Selected generate QR for kiosk orders");
                    break;
                case "iikofront":
                    _subscriptions.Add(new ExternalOperationsHandler(false));
                    _subscriptions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeHandler()));
                    PluginContext.Log.Warn("Selected generate QR for iikoFront orders");
                    break;
                case "any":
                    PluginContext.Log.Info("Selected generate QR for any orders");
                    _subscriptions.Add(new ExternalOperationsHandler());
                    _subscriptions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeHandler()));
                    break;
                default:
                    PluginContext.Log.Error("Set to default - any orders, because cannot parse order type '" + Settings.Default.OrdersTypes + "', it can be one of the following: \"Any\", \"Kiosk\", \"iikoFront\". ");
                    _subscriptions.Add(new ExternalOperationsHandler());
                    _subscriptions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(new ChequeHandler()));
                    break;
            }

            //Размер QR
            PluginContext.Log.Info("Check QR size and correction...");
            try {
                // Only an exact match after trimming and lower-casing counts, e.g. " Large "
                // becomes "large"; no match keeps the default, and an exception is logged as a
                // warning with the default kept.
                var currectSize =
                    new List<string> { "tiny", "small", "normal", "large", "extralarge" }.FirstOrDefault(x =>
                        x == Settings.Default.QrSize.Trim().ToLower());
                if (String.IsNullOrEmpty(currectSize)) {
                    PluginContext.Log.Info("Set to default, because size can be one of the following: \"tiny\", \"small\", \"normal\", \"large\", \"extralarge\".");
                } else {
                    QrSize = currectSize;
                }
            }
            catch (Exception e) 
            {
                PluginContext.Log.Warn($"{e.Message}");
            }

            try {
                //Качество QR
                var currectCorrection =
                    new List<string> { "low", "medium", "high", "ultra" }.FirstOrDefault(x =>
                        x == Settings.Default.QrCorrection.Trim().ToLower());
                if (String.IsNullOrEmpty(currectCorrection)) {
                    PluginContext.Log.Info("Set to default, because correction can be one of the following: \"low\", \"medium\", \"high\", \"ultra\".");
                } else {
                    QrCorrection = currectCorrection;
                }
            } 
            catch (Exception e) 
            {
                PluginContext.Log.Warn($"{e}");
            }
            
            PluginContext.Log.Info($"qrSize = {QrSize}  |  qrCorrection = {QrCorrection}");

            //Минимальная сумма заказа
            if (!Settings.Default.CheckTotalSum 
                && !Settings.Default.CheckSpacialDish)
                throw new Exception("Не настроен ни один из параметров для генерации купона!!!");

            // Reached only when at least one coupon check is on. A configured sum of 1 or less,
            // e.g. 0, leaves MinimalSum at 1; 1500 replaces it.
            if (Settings.Default.CheckTotalSum) {
                PluginContext.Log.Info("Setting minimal sum...");
                if (Settings.Default.MinimalSum > 1)
                    MinimalSum = Settings.Default.MinimalSum;
                else PluginContext.Log.Info($"Set to default, because sum from config is {Settings.Default.MinimalSum}.");
                PluginContext.Log.Info($"{nameof(MinimalSum)} = {MinimalSum}");
            }
        }
        
        /// <summary>
        /// Removes the lottery coupon of an order before the order is deleted
        /// </summary>
        /// <param name="tuple">Tuple: Order, who, view Manager</param>
        private void BeforeDeleteOrder((IOrder, IUser, IViewManager) tuple) {
            // Deleting and storning both drop the order's coupon through the same handler call.
            LotteryHandler.RemoveCoupone(tuple.Item1);
        }

        /// <summary>
        /// Removes the lottery coupon of a storned order
        /// </summary>
        /// <param name="tuple">Tuple: Order, orderDeletionInfo, who</param>
        private void OrderStorned((IOrder, Guid, IUser) tuple) {
            LotteryHandler.RemoveCoupone(tuple.Item1);
        }

        /// <summary>
        /// Executed before the session closes. Resends the lottery coupon info.
        /// </summary>
        private void CafeSessionClosing((IReceiptPrinter, IViewManager) tuple) {
            // Passes the trigger name as a label; unlike the button path, no view manager is
            // given.
            LotteryHandler.ReSendLotteriesCouponesInfo("CafeSessionClosing");
        }

        /// <summary>
        /// Resends the lottery coupon info on demand
        /// </summary>
        /// <param name="tuple">Tuple: View Manager, Printer</param>
        private void ButtonLotteryResend((IViewManager, IReceiptPrinter) tuple) {
            // Passes the view manager so the resend can show its outcome to the user who pressed
            // the button.
            LotteryHandler.ReSendLotteriesCouponesInfo("ButtonLotteryResend", tuple.Item1);
        }

        /// <summary>
        /// Executed before the session opens. Clears the lottery coupon info.
        /// </summary>
        private void CafeSessionOpening((IReceiptPrinter, IViewManager) tuple) {
            LotteryHandler.CleareLotteriesCouponesInfo();
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e) {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception) e.ExceptionObject);
        }
        
        /// <summary>
        /// Обязательный метод для <see cref="IDisposable"/>. 
        /// Вызывает отписку от всех событий.
        /// </summary>
        public void Dispose()
        {
            PluginContext.Log.Info("Dispose subscriptions...");
            // The null-conditional calls cover a constructor that failed before the list was
            // built, which leaves the list null, and null entries.
            _subscriptions?.ForEach(s => s?.Dispose());
        }
    }
}
