using System;
using System.Collections.Generic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Get.Front.SelleTor.Properties;
using Get.Front.SelleTor.Models.DTOs;
using Get.Front.SelleTor.Models.Helpers;

namespace Get.Front.SelleTor.Models.Handlers
{
    /// <summary>
    /// Prints a lottery coupon after the cheque of an eligible order, at most once per order.
    /// </summary>
    public class ChequeHandler : IChequeTaskProcessor
	{
		public bool IsPrimary => Settings.Default.IsPrimaryChequeTaskProcessor;

		public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
		{
			try
			{
                IOrder order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);

                // Any of the three caches counts, so an order that already got a coupon, even one
                // not yet sent, is skipped. Returning null adds nothing to the cheque.
                if (SelleTorPlugin.LotteryHandler.IsContainsInCache(chequeTask.OrderId) || !LotteryHelper.IsCanGenerateCoupone(order, OrderSourceTypes.Front))
                {
                    return null;
                }

                // This also records the order in the generated cache, so a later cheque for the
                // same order is skipped even if the steps below throw.
                LotteryEntity lotteryEntity = SelleTorPlugin.LotteryHandler.GetLottery(order, OrderSourceTypes.Front);

                string errorMessage = SelleTorPlugin.LotteryHandler.SendLotteryCouponeInfo(order.Id, lotteryEntity);

                // A failed send does not stop printing: the coupon stays in the pending queue, and
                // the operator is asked to resend it.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    viewManager.ShowErrorPopup($"Устраните проблему и перевыгрузите лотереии. Ошибка записи лотереии в основную базу данных: \n{errorMessage}");
                }

				// The coupon document is printed after the cheque.
				return new BeforeDoCheckActionResult {
					AfterCheque = new List<Document> { GenerateDocument(lotteryEntity.CouponNumber) }
				};
			}
			catch (Exception ex)
			{
                // Any error is logged and null returned, so the cheque goes out without a coupon
                // instead of the error propagating.
                PluginContext.Log.Error($"{ex}");
			}

			return null;
		}

		private Document GenerateDocument(long couponeNumber)
		{
			return new Document {
				Markup = LotteryHelper.CreateXElementCouponeInfo(couponeNumber)
			};
		}

		#region Dont need implemention

		public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager) { }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }

		public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }

		public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager) { }

		public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager) { }

		public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager) { }

		public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager) { }

		public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager) { }

		public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager) { }

		public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager) { }

		#endregion
	}
}
