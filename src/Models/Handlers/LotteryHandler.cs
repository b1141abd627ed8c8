/*
 * Issues lottery coupons for orders and writes them to the main database. Three local collections
 * keep coupons from being issued twice and let failed writes be retried. GetLottery builds a
 * coupon and records it as generated. SendLotteryCouponeInfo queues it as pending, writes it
 * through PostgresDBContext and, on success, moves it from pending to sent.
 * ReSendLotteriesCouponesInfo and CheckEndResend retry whatever is still pending.
 * CleareLotteriesCouponesInfo empties the generated and sent records but keeps pending coupons for
 * retry.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using Get.Common.Cache;
using Get.Front.SelleTor.Models.DTOs;
using Get.Front.SelleTor.Models.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Get.Front.SelleTor.Models.Handlers
{
    internal class LotteryHandler : IDisposable
	{
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

		/// <summary>
		/// The collections are static but assigned in the constructor, so every instance shares the
		/// set opened by the most recently constructed handler. This one holds pending coupons
		/// keyed by order id and loses an entry only after a successful write.
		/// </summary>
		private static LiteDatabaseCollection<Guid, LotteryEntity> _lotteryCache;
		/// <summary>
		/// Order ids of coupons that were written, each mapped to its source name.
		/// </summary>
		private static LiteDatabaseCollection<Guid, string> _sendedLotteryCache;
		/// <summary>
		/// Every coupon built by GetLottery, whether or not it was ever sent.
		/// </summary>
		private static LiteDatabaseCollection<Guid, LotteryEntity> _generatedLotteryCache;

		internal LotteryHandler(DataBase database)
		{
			_lotteryCache = database.CreateNewCollection<Guid, LotteryEntity>("Lotteries");
			_sendedLotteryCache = database.CreateNewCollection<Guid, string>("SendedLotteries");
            _generatedLotteryCache = database.CreateNewCollection<Guid, LotteryEntity>("GeneratedLotteries");
		}

		private long GetCouponeNumber(IOrder order)
		{
			// Produces 19 digits: a 12-digit local timestamp, two random digits, and the order
			// number fitted to five digits. For order 42 the number ends in two random digits
			// followed by 00042.
			return long.Parse($"{DateTime.Now.ToString("yyMMddHHmmss")}{NextRandom(10, 99)}{GetOrderNumber(order.Number)}");
		}

		private static int NextRandom(int minValue, int maxValue)
		{
			uint range = (uint)(maxValue - minValue);
			// limit is the largest multiple of range not above uint.MaxValue; rejecting draws at
			// or above it keeps every residue equally likely. For (10, 99) range is 89, so results
			// run from 10 to 98. maxValue must exceed minValue, since a zero range would divide by
			// zero.
			uint limit = uint.MaxValue - uint.MaxValue % range;
			byte[] buffer = new byte[4];
			uint value;

			do
			{
				_random.GetBytes(buffer);
				value = BitConverter.ToUInt32(buffer, 0);
			}
			while (value >= limit);

			return (int)(minValue + value % range);
		}

		private string GetOrderNumber(int number)
		{
			string numberString = number.ToString();

			if (numberString.Length == 5)
			{
				return numberString;
			}
			else if (numberString.Length < 5)
			{
				return numberString.PadLeft(5, '0');
			}
			else
			{
				// Numbers longer than five digits keep their first five, so 1234567 becomes 12345,
				// while 42 is padded to 00042.
				return numberString.Substring(0, 5);
			}
		}

		internal void RemoveCoupone(IOrder order)
		{
			// Drops only the pending entry; sent and generated records for the order remain, so
			// IsContainsInCache still reports the order.
			_lotteryCache.Remove(order.Id);
		}

		internal LotteryEntity GetLottery(IOrder order, OrderSourceTypes source)
		{
			long couponeNumber = GetCouponeNumber(order);

            LotteryEntity lotteryEntity = new LotteryEntity(order, couponeNumber, source);

			// The coupon is recorded before any send, so a repeat request for the same order is
			// recognized even when sending is off or fails.
			_generatedLotteryCache.AddOrUpdate(order.Id, lotteryEntity);

            return lotteryEntity;
		}

		internal string SendLotteryCouponeInfo(Guid orderId, LotteryEntity lotteryEntity, bool isReSend = false)
		{
            if (!isReSend)
            {
			    // On a resend the entry already sits in the pending queue, so adding it again is
			    // skipped.
			    _lotteryCache.AddOrUpdate(orderId, lotteryEntity);
            }

			PostgresDBContext context = null;

			try
			{
				context = PostgresDBContext.GetContext();

				SendLotteryCouponeInfo(lotteryEntity, context);

                // The coupon leaves the pending queue only after the database write has returned,
                // so a failure keeps it queued for ReSendLotteriesCouponesInfo.
                _lotteryCache.Remove(orderId);

                _sendedLotteryCache.AddOrUpdate(orderId, lotteryEntity.Source);

                return string.Empty;
			}
			catch (Exception ex)
			{
                string errorMessage = ex.InnerException == null ? ex.Message : ex.InnerException.Message;

                PluginContext.Log.Error($"Error of {(isReSend ? "re" : "")}send lottery info for order {orderId}[{JsonConvert.SerializeObject(lotteryEntity)}]:\n {ex}");

				// A resend throws, so the batch loop stops at the first failing coupon. A first
				// send returns the message instead, so the caller can still print the coupon.
				if (isReSend)
				{
					throw new Exception($"Заказ #{lotteryEntity.OrderNumber} - {errorMessage}");
				}

                return errorMessage;
			}
			finally
			{
                // The context is disposed on both paths; if GetContext fails, it is still null
                // here.
                context?.Dispose();
			}
		}

		private void SendLotteryCouponeInfo(LotteryEntity lotteryEntity, PostgresDBContext context)
		{
			PluginContext.Log.Info($"Try to send lottery coupone info for order #{lotteryEntity.OrderNumber}({lotteryEntity.OrderId})[{lotteryEntity.Source}]\n{JsonConvert.SerializeObject(lotteryEntity)}");

			context.AddLottary(lotteryEntity);

            PluginContext.Log.Info($"Lottery coupone info for order #{lotteryEntity.OrderNumber}({lotteryEntity.OrderId})[{lotteryEntity.Source}] sent.");
		}

		internal void ReSendLotteriesCouponesInfo(string source, IViewManager vm = null)
        {
			try
			{
                PluginContext.Log.Info($"Try resend couponse [{source}]");

                if (_lotteryCache.Count > 0)
                {
                    // A single failure throws out of this loop, so the coupons after it remain
                    // pending and the success message is not shown.
                    foreach (var item in _lotteryCache.GetAll())
                    {
                        SendLotteryCouponeInfo(item.Key, item.Value, true);
                    }

                    // Without a view manager the result goes to a front notification; otherwise it
                    // is shown in a popup.
                    if (vm == null)
                    {
					    PluginContext.Operations.AddNotificationMessage("Выгрузка лотерей прошла успешно.", SelleTorPlugin.PluginName);
                    }
                    else
                    {
                        vm.ShowOkPopup("Лотерея", "Выгрузка данных прошла успешно.");
                    }

                    PluginContext.Log.Info($"All couponse resended [{source}]");
                }
                else if (vm != null)
                {
                    vm.ShowOkPopup("Лотерея", "Очередь данных пуста.");
                }
			}
			catch (Exception ex)
			{
                string errorMessage = ex.InnerException == null ? ex.Message : ex.InnerException.Message;

                PluginContext.Log.Error($"[{source}] {ex}");

				if (vm == null)
				{
					PluginContext.Operations.AddErrorMessage($"Ошибка при выгрузке данных: {errorMessage}", SelleTorPlugin.PluginName);
				}
				else
				{
					vm.ShowErrorPopup($"Ошибка при выгрузке данных: {errorMessage}");
				}
			}
		}

		internal void CheckEndResend()
        {
			// Does nothing when the pending queue is empty, so no notification appears in that
			// case.
			if (_lotteryCache.Count > 0)
			{
                ReSendLotteriesCouponesInfo("CheckEndResend");
			}
		}

        internal bool IsContainsInCache(Guid orderId)
        {
            // Returns true when the order has any coupon record: sent, pending, or only generated.
            bool isContains = _sendedLotteryCache.Contains(orderId);

            if (!isContains)
            {
                isContains = _lotteryCache.Contains(orderId);
            }

            if (!isContains)
            {
                isContains = _generatedLotteryCache.Contains(orderId);
            }

            return isContains;
        }

        internal void CleareLotteriesCouponesInfo()
        {
            // Pending coupons are left untouched so they can still be resent.
            if (_sendedLotteryCache.Count > 0)
            {
                _sendedLotteryCache.RemoveAll();
            }

            if (_generatedLotteryCache.Count > 0)
            {
                _generatedLotteryCache.RemoveAll();
            }
        }

		public void Dispose()
		{
		}
	}
}
