/*
 * Holds one lottery coupon as a row of the loyalty_coupons table. The constructor that takes an
 * order fills it in at the moment a coupon is issued. The parameterless constructor creates an
 * empty coupon whose properties are set afterwards.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Get.Front.SelleTor.Models.DTOs
{
    [Table("loyalty_coupons")]
	public class LotteryEntity
	{
		public LotteryEntity() { }

		public LotteryEntity(IOrder order, long couponeNumber, OrderSourceTypes source)
		{
			// The date is stored in UTC, while the caller builds the coupon number itself from
			// local time.
			Date = DateTime.UtcNow;

			OrderNumber = order.Number;
			OrderId = order.Id;
			OrderSum = order.ResultSum;
			CouponNumber = couponeNumber;
			Source = source.ToString();
			// A non-blank restaurant name in the plugin settings overrides the host restaurant's
			// name.
			RestaurantName = string.IsNullOrWhiteSpace(Properties.Settings.Default.Restaurant) ? PluginContext.Operations.GetHostRestaurant().Name : Properties.Settings.Default.Restaurant;
			Status = true;

			// Phone and client name are copied only for delivery orders from the front; kiosk
			// coupons and ordinary front orders leave both null.
			if (source == OrderSourceTypes.Front && order is IDeliveryOrder deliveryOrder)
			{
				ClientPhone = deliveryOrder.Phone;
				ClientFullName = deliveryOrder.Client?.Name;
			}
		}

		/// <summary>
		/// The coupon number is the primary key, so two coupons with the same number cannot both be
		/// stored in the table.
		/// </summary>
		[Key]
		[Column("couponNumber")]
		public long CouponNumber { get; set; }

		[Column("iikoOrderNumber")]
		public int OrderNumber { get; set; }

		[Column("orderPrice")]
		public decimal OrderSum { get; set; }

		[Column("date")]
		public DateTime Date { get; set; }

		/// <summary>
		/// OrderId and Source are kept out of the table mapping and only travel with the object,
		/// for example into logs and the local caches.
		/// </summary>
		[NotMapped]
		public Guid? OrderId { get; set; }

		[NotMapped]
		public string Source { get; set; }

		[Column("nameRestoran")]
		public string RestaurantName { get; set; }

		[Column("status")]
		public bool Status { get; set; }

		[Column("numberPhone")]
		public string ClientPhone { get; set; }

		[Column("fullName")]
		public string ClientFullName { get; set; }
	}

	public enum OrderSourceTypes
	{
		Front,
		Kiosk
	}
}
