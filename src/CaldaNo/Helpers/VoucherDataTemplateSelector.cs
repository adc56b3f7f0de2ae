/*
 * Picks a Xamarin.Forms item template for each Voucher: audio vouchers use audioTemplate and every
 * other type uses photoTemplate, while a non-Voucher item makes the cast throw.
 */
using System;
using CaldaNo.Models;
using Xamarin.Forms;

namespace CaldaNo.Helpers
{
	class VoucherDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate photoTemplate { get; set; }
		public DataTemplate audioTemplate { get; set; }

		protected override DataTemplate OnSelectTemplate(
			object item, BindableObject container)
		{
			if (((Voucher)item).type == Voucher.Type.Audio)
				return audioTemplate;

			return photoTemplate;
		}
	}
}
