/*
 * Backs the voucher step. It exposes the record's vouchers and two flags computed from the
 * project's voucher rules. AddVoucher and RemoveVoucher change the record's collection and
 * announce the vouchers list and both flags again.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;

using CaldaNo.Helpers;
using CaldaNo.Models;
using CaldaNo.Models.Projects;

namespace CaldaNo.ViewModels
{
    public class VoucherViewModel : AudioViewModel
    {
        public Project project { get; private set; }
        public Record record { get; private set; }
        public ObservableCollection<Voucher> vouchers
        {
            get
            {
                return record.vouchers;
            }
        }
        /// <summary>
        /// For example, with requireVoucher true and multipleVouchers false, no vouchers gives
        /// haveEnoughVouchers false and canAddVoucher true, and one voucher flips both.
        /// </summary>
        public bool haveEnoughVouchers
        {
            get
            {
                return ! project.requireVoucher || record.vouchers.Count > 0;
            }
        }
        public bool canAddVoucher
        {
            get
            {
                return project.multipleVouchers || record.vouchers.Count < 1;
            }
        }

        public VoucherViewModel(Project project, Record record)
        {
            this.project = project;
            this.record = record;
        }

        public async Task<bool> AddVoucher(string path, Voucher.Type type)
        {
            Voucher voucher = new Voucher(record, path, type);
            // Only photos get a thumbnail, made using the app's width. A thumbnail failure is
            // ignored, and the voucher is still added.
            if (type == Voucher.Type.Photo)
            {
                LoadingText = "Generating thumbnail";
                try
                {
                    await DependencyService.Get<IPlatformTools>().CreateThumbnail(voucher.path, voucher.thumbnailPath, (int)App.ActualWidth);
                }
                catch (Exception) { }
            }

            record.vouchers.Add(voucher);
            OnPropertyChanged("vouchers");
            OnPropertyChanged("haveEnoughVouchers");
            OnPropertyChanged("canAddVoucher");
            return true;
        }

        public async Task<bool> RemoveVoucher(Voucher voucher)
        {
            record.vouchers.Remove(voucher);
            OnPropertyChanged("vouchers");
            OnPropertyChanged("haveEnoughVouchers");
            OnPropertyChanged("canAddVoucher");
            return true;
        }
    }
}
