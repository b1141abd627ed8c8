using Resto.Front.Api;
using Get.Front.SelleTor.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Resto.Front.Api.Data.Orders;

namespace Get.Front.SelleTor.Models.Helpers
{
    internal static class LotteryHelper
	{
		/// <summary>
		/// There are two rules, and the sum rule is checked first. An order qualifies when
		/// CheckTotalSum is set and ResultSum &gt;= MinimalSum. With a minimum of 700, 700
		/// qualifies and 699.99 does not. Otherwise it qualifies when CheckSpacialDish is set and a
		/// non-deleted product item's DescriptionForeign contains "DoLottery", matched
		/// case-sensitively.
		/// </summary>
		internal static bool IsCanGenerateCoupone(IOrder order, OrderSourceTypes orderSourceType)
		{
			if (Properties.Settings.Default.CheckTotalSum && order.ResultSum >= SelleTorPlugin.MinimalSum)
			{
                PluginContext.Log.Info($"[{orderSourceType}] [{order.Id}] A coupon will be generated - the order #{order.Number} amount [{order.ResultSum}] is greater than the amount in the config [{SelleTorPlugin.MinimalSum}]");

				return true;
			}
			else if (Properties.Settings.Default.CheckSpacialDish && order != null && order.Items?.Where(x => x is IOrderProductItem)?.Count() > 0)
			{
				foreach (IOrderProductItem item in order.Items.Where(x => !x.Deleted).OfType<IOrderProductItem>().ToList())
				{
					if (!string.IsNullOrWhiteSpace(item.Product.DescriptionForeign) && item.Product.DescriptionForeign.Contains("DoLottery"))
					{
                        PluginContext.Log.Info($"[{orderSourceType}] [{order.Id}] A coupon will be generated - the product '{item.Product.Name}' in the order #{order.Number} has a trigger [DoLottery] for coupon generation");
						return true;
					}
				}
			}

            PluginContext.Log.Info($"[{orderSourceType}] The order #{order.Number} [{order.Id}] did not pass the coupon generation condition");

			return false;
		}

		/// <summary>
		/// Builds the receipt markup for the coupon. Each block is followed by an np element.
		/// </summary>
		internal static XElement CreateXElementCouponeInfo(long couponeNumber)
		{
			XElement doc = new XElement("doc");

            XElement np = new XElement("np");

            // The first header and first footer lines are always added, even when blank. The
            // second and third lines are added only when they are not blank.
            XElement header = new XElement("center",
                              new XElement("split",
                              new XElement("f1", Properties.Settings.Default.QrHeader)));

			doc.Add(header);

			// The same np instance is added many times. After the first Add it already has a
			// parent, so LINQ to XML adds a copy each time.
			doc.Add(np);

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrHeader2Line))
			{
				XElement header2 = new XElement("center",
								  new XElement("split",
								  new XElement("f1", Properties.Settings.Default.QrHeader2Line)));

				doc.Add(header2);
                doc.Add(np);
			}

            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrHeader3Line))
			{
                XElement header3 = new XElement("center",
                                   new XElement("split",
                                   new XElement("f1", Properties.Settings.Default.QrHeader3Line)));

				doc.Add(header3);
                doc.Add(np);
			}

            XElement coupone = new XElement("center",
                               new XElement("f1", GetCouponeNumberWithSeparator(couponeNumber, '-')));

			doc.Add(coupone);

			doc.Add(np);

            XElement qrcode = new XElement("center",
                              new XElement("qrcode",
                              new XAttribute("size", SelleTorPlugin.QrSize),
                              new XAttribute("correction", SelleTorPlugin.QrCorrection),
                              Properties.Settings.Default.Qr));

			doc.Add(qrcode);

			doc.Add(np);

            XElement footer = new XElement("center",
                              new XElement("split",
                              new XElement("f1", Properties.Settings.Default.QrFooter)));

			doc.Add(footer);

			doc.Add(np);

            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrFooter2Line))
			{
				XElement footer2 = new XElement("center",
								   new XElement("split",
								   new XElement("f1", Properties.Settings.Default.QrFooter2Line)));

				doc.Add(footer2);

				doc.Add(np);
			}

            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrFooter3Line))
			{
				XElement footer3 = new XElement("center",
								   new XElement("split",
								   new XElement("f1", Properties.Settings.Default.QrFooter3Line)));

				doc.Add(footer3);

				doc.Add(np);
			}

			return doc;
		}

		/// <summary>
		/// This is the kiosk counterpart of CreateXElementCouponeInfo, using the same setting texts
		/// joined with "&lt;br&gt;". For header "H", footer "F" and number 123456789: Header is
		/// "H&lt;br&gt;1234-5678-9&lt;br&gt;" and Footer is "&lt;br&gt;F".
		/// </summary>
		internal static Dictionary<string, object> CreatePrintCouponeInfo(long couponeNumber)
		{
			string header = Properties.Settings.Default.QrHeader;

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrHeader2Line))
			{
				header += "<br>" + Properties.Settings.Default.QrHeader2Line;
			}

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrHeader3Line))
			{
				header += "<br>" + Properties.Settings.Default.QrHeader3Line;
			}

			string footer = Properties.Settings.Default.QrFooter;
          
			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrFooter2Line))
			{
				footer += "<br>" + Properties.Settings.Default.QrFooter2Line;
			}

			if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.QrFooter3Line))
			{
				footer += "<br>" + Properties.Settings.Default.QrFooter3Line;
			}

			return new Dictionary<string, object> {
                { "Operation", "Print" },
                { "DataType", "Qr" },
                { "Data", Properties.Settings.Default.Qr },
                { "Header", header + "<br>" + GetCouponeNumberWithSeparator(couponeNumber, '-') + "<br>" },
                { "Footer", "<br>" + footer }
            };
		}

		/// <summary>
		/// Groups the digits in fours from the left, so the last group may be shorter: 123456789
		/// gives "1234-5678-9". A minus sign counts as a character, so -1234 gives "-123-4".
		/// </summary>
		private static string GetCouponeNumberWithSeparator(long couponeNumber, char separator = '-')
		{
			return string.Join(separator.ToString(), couponeNumber.ToString().Select((c, i) => new { c, i }).GroupBy(x => x.i / 4).Select(g => new string(g.Select(x => x.c).ToArray())));
		}
	}
}
