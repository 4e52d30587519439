using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TalviBex.Model
{
	/// <summary>
	/// Order built while taking a donation and sent to the server as JSON.
	/// </summary>
	public class Cart
	{
		#region vars
		[JsonProperty("MobileId")]
		public string MobileId { get; set; }

		[JsonProperty("Items")]
		public List<ProductOrder> Items { get; set; } = new List<ProductOrder>();

		[JsonProperty("PaymentProcessorTypeId")]
		public int? PaymentProcessorTypeId { get; set; }

		[JsonProperty("PaymentMethodType")]
		public int PaymentMethodType { get; set; }

        /// <summary>
        /// No JsonProperty, so it serializes under its own property name.
        /// </summary>
        public Dictionary<string, string> PaymentData { get; set; } = new Dictionary<string, string>();

        [JsonProperty("Currency")]
        public string Currency { get; set; } = "USD";

		/// <summary>
		/// Last product added wins; a cart mixing recurring patterns keeps only the last one.
		/// </summary>
		public string Recurring { get; set; }

		[JsonProperty("IsSpreedly")]
		public bool IsSpreedly { get; set; }

		[JsonProperty("PaperCheck")]
		public bool IsPaperCheck { get; set; }

		[JsonProperty("ACH")]
		public bool IsACH { get; set; }

		[JsonProperty("Cash")]
		public bool IsCash { get; set; }

		[JsonProperty("ABARouting")]
		public string ABARouting { get; set; }

		[JsonProperty("ACHAccount")]
		public string ACHAccount { get; set; }

		[JsonProperty("ACHType")]
		public string ACHType { get; set; }

		[JsonProperty("Serial")]
		public string Serial { get; set; }

		[JsonProperty("Device")]
		public string Device { get; set; }

		[JsonProperty("Track1")]
		public string Track1 { get; set; }

		[JsonProperty("Track2")]
		public string Track2 { get; set; }

		[JsonProperty("EncryptedTrack")]
		public string EncryptedTrack { get; set; }
		#endregion vars

		public Cart()
		{
			// A fresh GUID per cart lets the server tell carts apart even when the same order is
			// resent.
			MobileId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Add one of product to cart
		/// </summary>
		/// <param name="product">Product to add</param>
		public void AddProduct(Product product)
		{
			// Each call appends a new line even for an SKU already present, so two taps give two
			// lines of quantity 1.
			Items.Add(new ProductOrder(product.SKU, 1, product.Cost.ToString()));
			Recurring = product.Recurring;
		}

		/// <summary>
		/// Add other of product to cart
		/// </summary>
		/// <param name="product">Product</param>
		/// <param name="amount">Amount for product</param>
		public void AddOtherAmountProduct(Product product, decimal amount)
		{
			// The typed amount replaces the product cost; it is formatted with the current
			// culture, so a decimal comma can appear.
			Items.Add(new ProductOrder(product.SKU, 1, amount.ToString()));
			Recurring = product.Recurring;
		}

		/// <summary>
		/// Add specified quantity for a product
		/// </summary>
		/// <param name="product">Product to add</param>
		/// <param name="quantity">Quantity to be added</param>
		public void AddProduct(Product product, int quantity)
		{
			// Only the first matching SKU is found; the new order is inserted before it and the
			// old line is kept, so the SKU then appears twice.
			ProductOrder duplicateProduct = Items.Find((p) => p.SKU == product.SKU);
			ProductOrder productOrder = new ProductOrder(product.SKU, quantity, product.Cost.ToString());
			if (duplicateProduct == null)
			{
				Items.Add(productOrder);
			}
			else
			{
				Items.Insert(Items.IndexOf(duplicateProduct), productOrder);
			}
		}

		/// <summary>
		/// Remove a product from list
		/// </summary>
		/// <param name="product">The product to be removed</param>
		public void RemoveProduct(Product product)
		{
			// Removes only the first line with this SKU; nothing happens if none matches.
			ProductOrder po = Items.Find((productOrder) => productOrder.SKU == product.SKU);
			if (po != null)
			{
				Items.Remove(po);
			}
		}

		/// <summary>
		/// Remove all products from cart
		/// </summary>
		public void RemoveAllProducts()
		{
			// Replaces the list instead of clearing it, so a reference taken earlier still sees
			// the old items.
			Items = new List<ProductOrder>();
		}

        public void ClearPaymentData()
        {
            PaymentData = new Dictionary<string, string>();
        }
	}
}
