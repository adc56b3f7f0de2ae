#pragma warning disable 1591

namespace MobileMapper.Droid {
	
	
	/// <summary>
	///  Resource class.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		/// <summary>
		///  Styleable class.
		/// </summary>
		public partial class Styleable {
			
			static Styleable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable() {
			}
		}
		
		/// <summary>
		///  Xml class.
		/// </summary>
		public partial class Xml {
			
			// aapt resource value: 0x7f100000
			public const int file_paths = 2131689472;
			
			// aapt resource value: 0x7f100001
			public const int xamarin_essentials_fileprovider_file_paths = 2131689473;
			
			static Xml() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
