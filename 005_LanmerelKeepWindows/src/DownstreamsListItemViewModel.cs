/*
 * Wraps one downstream device for a list row and supplies a display name for its device type and
 * the name of the controller it is linked to. The type name is chosen by the runtime class name of
 * the item: each known class gets a fixed label and any other class gets a derived one. For
 * IsonasDownstreamInfo items the constructor replaces the item's common name with that controller
 * name.
 */
namespace Lanmerel.Keep.Windows
{
	using System;
	using System.Linq;
	using Keep.WebApi.Model;

	public class DownstreamsListItemViewModel : InfoViewModel<DownstreamInfo>
	{
		public string TypeName
		{
			get
			{
				// Matching is by the simple name of the runtime type, so a subclass of a listed
				// class falls to the default case, and a class with the same name in another
				// namespace would get the same label.
				switch (Item.GetType().Name)
				{
					case nameof(Ep1501OnBoardInfo):
						return "FN-C1501 (On-Board)";
					case nameof(Ep1502OnBoardInfo):
						return "FN-C3202 (On-Board)";
					case nameof(Ep4502OnBoardInfo):
						return "FN-C4502 (On-Board)";
					case nameof(Lp1501OnBoardInfo):
						return "FN-LP1501 (On-Board)";
					case nameof(Lp3202OnBoardInfo):
						return "FN-LP3202 (On-Board)";
					case nameof(Lp4502OnBoardInfo):
						return "FN-LP4502 (On-Board)";
					case nameof(Mr50Info):
						return "FN-RIM1 (MR50)";
					case nameof(Mr52Info):
						return "FN-RIM2 (MR52)";
					case nameof(Mr16InInfo):
						return "FN-16IN (MR16in)";
					case nameof(Mr16OutInfo):
						return "FN-16OUT (MR16out)";
					case nameof(Pim400Info):
						return "FN-PIM400 (PIM400)";
					case nameof(Ad300_RsdInfo):
						return "FN-AD300-RSD (Schlage AD300)";
					case nameof(NdeGatewayInfo):
						return "FN-GWE (ENGAGE Gateway)";
					case nameof(AperioHubInfo):
						return "FN-AH30R12 (Aperio 1:8 Hub)";
					case nameof(Mr51EInfo):
						return "FN-RIM1e (MR51e)";
					case nameof(Rim2EInfo):
						return "FN-RIM2e (MR62e)";
					case nameof(FnM510InInfo):
						return "FN-M5-10IN";
					case nameof(FnM516DoInfo):
						return "FN-M5-16DO";
					case nameof(FnM516DorInfo):
						return "FN-M5-16DOR";
					case nameof(FnM5_2KInfo):
						return "FN-M5-2K";
					case nameof(FnM52RpInfo):
						return "FN-M5-2RP";
					case nameof(FnM52SrpInfo):
						return "FN-M5-2SRP";
					case nameof(FnM58RpInfo):
						return "FN-M5-8RP";
					case nameof(Pw5K1R1Info):
						return "Dorvevia - PW5K1R1";
					case nameof(Pw6K1InInfo):
						return "Dorvevia - PW6K1IN";
					case nameof(Pw6K1OutInfo):
						return "Dorvevia - PW6K1OUT";
					case nameof(Pw6K1R2Info):
						return "Dorvevia - PW6K1R2";
					case nameof(Ac_1PInfo):
						return "AC-1P";
					case nameof(Ac_1Info):
						return "AC-1";
					case nameof(MS_ACSInfo):
						return "FN-MS-ACS (MS-ACS)";
					case nameof(MS_I8SInfo):
						return "FN-MS-I8S (MS-I8S)";
					case nameof(MS_R8SInfo):
						return "FN-MS-R8S (MS-R8S)";
					case nameof(FnNl4Info):
						return "FN-NL4";
					case nameof(KoneInfo):
						return "Kone KGC";
					case nameof(Pro32R1Info):
						return "Dorvevia - PRO32R1";
					case nameof(Pro32InInfo):
						return "Dorvevia - PRO32IN";
					case nameof(Pro32OutInfo):
						return "Dorvevia - PRO32OUT";
					case nameof(Pro32R2Info):
						return "Dorvevia - PRO32R2";
					case nameof(Pro42R2Info):
						return "Dorvevia - PRO42R2";
					case nameof(Pro42IcOnBoardInfo):
						return "Dorvevia - PRO42IC (On-Board)";
					case nameof(AperioHub40Info):
						return "FN-AH40 (Aperio 40 Hub)";
					case nameof(VrinxInfo):
						return "VRINX Panel";
					case nameof(AperioHubGen5Info):
						return "FN-AH30R12 (Aperio 1:16 Hub)";
					case nameof(Mp1501OnBoardInfo):
						return "MP1501 (On-Board)";
					case nameof(Mp1502OnBoardInfo):
						return "MP1502 (On-Board)";
					case nameof(Mp4502OnBoardInfo):
						return "MP4502 (On-Board)";
					default:
						// The default removes every occurrence of "Info" from the class name and
						// passes the rest to AddSpacesToSentence; a class named FooBarInfo, for
						// example, reaches that call as FooBar.
						return $"{Item.GetType().Name.Replace("Info", string.Empty).AddSpacesToSentence()}";
				}
			}

			set
			{
			}
		}

		public string ConnectedTo
		{
			get
			{
				// Takes the common name of the one object link whose relation is Controller. It
				// returns null when there is no such link, and SingleOrDefault throws if there are
				// two or more.
				return Item.ObjectLinks.SingleOrDefault(x => x.Relation == "Controller")?.CommonName;
			}
		}

		public DownstreamsListItemViewModel(DownstreamInfo downstream)
			: base(downstream)
		{
			// This writes into the wrapped model object itself, and a null ConnectedTo clears its
			// common name; a reload builds new items, so the name is set again from the current
			// links.
			if (this.Item is IsonasDownstreamInfo)
			{
				this.Item.CommonName = this.ConnectedTo;
			}
		}
	}
}
