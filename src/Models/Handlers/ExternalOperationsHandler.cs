/*
 * Exposes coupon issuing to other plugins as a named external operation. A caller sends a
 * serialized RPC request carrying an order id and gets back a serialized response whose Params
 * hold coupon print data, or null when nothing should be printed. Each call checks the lottery
 * caches so the same order never gets a second coupon. It then checks eligibility for the kiosk
 * source, generates the coupon and, when sending is on, writes it to the main database before
 * answering. Dispose releases the registration made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeOpen.Binaries.ExternalOperations.RPC;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Get.Front.SelleTor.Models.DTOs;
using Get.Front.SelleTor.Models.Helpers;

namespace Get.Front.SelleTor.Models.Handlers
{
    internal class ExternalOperationsHandler : IDisposable
	{
		/// <summary>
		/// When false, coupons are still generated and recorded, but they are neither written to
		/// the database nor returned for printing.
		/// </summary>
		private readonly bool _isSwitchedOn;
		private readonly List<IDisposable> _disposebls;

		public ExternalOperationsHandler(bool isSwitchedOn = true)
		{
			_isSwitchedOn = isSwitchedOn;

			_disposebls = new List<IDisposable>() { PluginContext.Operations.RegisterExternalOperation(SelleTorPlugin.PluginName,
				                                                                                       "GetOrderAdditionalPrintInfoExternal",
				                                                                                       GetOrderAdditionalPrintInfo) };
		}

		private byte[] GetOrderAdditionalPrintInfo((byte[] rpcRequestArray, string code, int version, Guid instanceId) tuple)
		{
            PluginContext.Log.Info("GetOrderAdditionalPrintInfo External called");

                // Decoding happens before the try block, so a request that cannot be decoded
                // raises to the caller instead of producing a failed response.
                RpcRequest request = Helper.ByteArrayToRequest(tuple.rpcRequestArray);

                PluginContext.Log.Info(" -> -> Request from ext plugin:\n" + JsonConvert.SerializeObject(request));

                RpcResponse response = new RpcResponse() { Success = true };

                try
                {

                    request.Params.TryGetValue("orderId", out object oOrderId);
                    // A missing value and a non-Guid value both land in the catch below, which
                    // yields Success = false with this message.
                    if (oOrderId == null || !Guid.TryParse(oOrderId.ToString(), out Guid orderId)) throw new Exception("Parameter \"orderId\" don't has value.");

                    IOrder order = PluginContext.Operations.GetOrderById(orderId);

                    // The check covers generated, pending and sent coupons. An order asked about
                    // twice, even with sending switched off, gets null on the second call.
                    if (SelleTorPlugin.LotteryHandler.IsContainsInCache(orderId))
                    {
                        PluginContext.Log.Info($"[{orderId}] The coupon was generated previously");
                        response.Params = null;
                    }
                    else if (!LotteryHelper.IsCanGenerateCoupone(order, OrderSourceTypes.Kiosk))
                    {
                        response.Params = null;
                    }
                    else
                    {
                        LotteryEntity lotteryEntity = SelleTorPlugin.LotteryHandler.GetLottery(order, OrderSourceTypes.Kiosk);

                        if (!_isSwitchedOn)
                        {
                            PluginContext.Log.Info($"[{orderId}] Coupone was genereted but not sent, sending is switched Off");
                            response.Params = null;
                        }
                        else
                        {
                            // A failed write does not stop printing. The coupon stays in the
                            // pending queue for a later resend, and only the error is logged here.
                            string errorMessage = SelleTorPlugin.LotteryHandler.SendLotteryCouponeInfo(order.Id, lotteryEntity);

                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                PluginContext.Log.Error($"Устраните проблему и перевыгрузите лотереии. Ошибка записи лотереии в основную базу данных: {errorMessage}");
                            }

                            response.Params = LotteryHelper.CreatePrintCouponeInfo(lotteryEntity.CouponNumber);
                        }
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error($"{ex}");

                    // Any exception raised inside the try, including one from looking up the
                    // order, is reported through the response rather than thrown to the calling
                    // plugin.
                    response.Success = false;
                    response.Exception = new RpcException(ex.Message);
                }

                PluginContext.Log.Info(" <- <- Response to ext plugin:\n" + JsonConvert.SerializeObject(response));

                return Helper.ResponseToByteArray(response);

		}

		public void Dispose()
		{
			_disposebls.ForEach(x => x?.Dispose());
		}
	}
}
