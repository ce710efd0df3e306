/*
 * Builds a flat list of display rows for the wallet screen from DalsariaAPI's current portfolio,
 * converting each positive balance into one of four base currencies. Messages drive it: gotWallet
 * and refreshPortfolio rebuild the list, switchBasePortfolio moves to the next base and saves it
 * under base_index, Logout empties the list, and LoginFailed returns to authentication.
 * setupHoldings replaces the collection as a whole and then announces Holdings, so bindings
 * receive a new object rather than item-by-item changes.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using FreshMvvm;
using MelreRio.Services;
using MelreRio.Pages;
using Xamarin.Essentials;

namespace MelreRio.PageModels
{
    public class WalletPageModel : TabTemplatePageModel
    {
	    /// <summary>
	    /// Returns empty for null or empty input; otherwise only the first character is uppercased,
	    /// so "wallet" becomes "Wallet".
	    /// </summary>
	    public static string FirstCharToUpper(string s)
	    {
		    if (string.IsNullOrEmpty (s))
			    return string.Empty;

		    return char.ToUpper (s[0]) + s.Substring (1);
	    }
	    public ObservableCollection<HoldingLine> Holdings
	    {
		    get { return _holdings; }
		    set {_holdings = value; }
	    }
	    /// <summary>
	    /// One row of the wallet list. Exchange headers, asset lines and spacers all use this type
	    /// and differ only in height, font size, color and text.
	    /// </summary>
	    public class HoldingLine
	    {
		    String _name;
		    String _legend;
		    String _convertedValue;
		    Color _color;
		    int _fontSize;
		    double _height;

		    public string Name
		    {
			    get
			    {
				    return _name;
			    }
			    set
			    {
				    _name = value;
			    }
		    }
		    public string Legend
		    {
			    get
			    {
				    return _legend;
			    }
			    set
			    {
				    _legend = value;
			    }
		    }

		    public double Height
		    {
			    get
			    {
				    return _height;
			    }
			    set
			    {
				    _height = value;
			    }
		    }

		    public Color BackColor
		    {
			    get
			    {
				    return _color;
			    }
			    set
			    {
				    _color = value;
			    }
		    }

		    public int FontSz
		    {
			    get
			    {
				    return _fontSize;
			    }
			    set
			    {
				    _fontSize = value;
			    }
		    }

		    public string ConvertedValue
		    {
			    get
			    {
				    return _convertedValue;
			    }
			    set
			    {
				    _convertedValue = value;
			    }
		    }
	    }

		/// <summary>
		/// base_index stores a position in this array, so the order defines which base a saved
		/// index selects.
		/// </summary>
		private readonly string[] bases = new string[] {"USD", "BTC", "ETH", "EUR" };
		private int currentBaseIndex = 0;
		private ObservableCollection<HoldingLine> _holdings;

        public WalletPageModel()
        {
			// Restores the last chosen base; the default of 0 selects USD.
			currentBaseIndex = Preferences.Get("base_index", 0);
			_holdings = new ObservableCollection<HoldingLine>();
			var hideDust = Preferences.Get("hide_dust", false);
			MessagingCenter.Subscribe<DalsariaAPI>(this, "gotWallet", (sender) =>
			{
				setupHoldings();
			});
			MessagingCenter.Subscribe<WalletPage>(this, "refreshPortfolio", (sender) =>
			{
				setupHoldings();
			});
			MessagingCenter.Subscribe<WalletPage>(this, "switchBasePortfolio", (sender) =>
			{
				// Cycles USD, BTC, ETH, EUR and back again: from index 3, adding 1 gives 4, which
				// wraps to 0.
				currentBaseIndex += 1;
				if (currentBaseIndex >= bases.Length)
					currentBaseIndex = 0;
				Preferences.Set("base_index", currentBaseIndex);
				setupHoldings();
			});
			MessagingCenter.Subscribe<DalsariaAPI> (this, "Logout", (sender) =>
				{
					_holdings = new ObservableCollection<HoldingLine>();
					PropertyHasChanged("Holdings");
				});
			
			MessagingCenter.Subscribe<DalsariaAPI>(this, "LoginFailed", (sender) =>
			{
				CoreMethods.SwitchOutRootNavigation(nameof(AuthenticationContainer));
			});
		}
		void setupHoldings()
		{
			var theBase = bases[currentBaseIndex];
			// The new collection replaces the old one even when the portfolio is null, but in that
			// case Holdings is not announced.
			_holdings = new ObservableCollection<HoldingLine>();
			bool hideDust = Preferences.Get("hide_dust", false);
			// Any exception, such as a missing Rates key, is swallowed; _holdings stays partly
			// filled and Holdings is not announced.
			try
			{
				if (DalsariaAPI.Instance.currentPortfolio != null)
				{
					foreach (var h in DalsariaAPI.Instance.currentPortfolio.Holdings)
					{
						// Each exchange starts with a 40-high header row whose right column names
						// the chosen base.
						_holdings.Add(new HoldingLine()
						{
							Name = h.Exchange.ToUpper(),
							Height = 40,
							BackColor = Color.FromHex("32000000"),
							FontSz = 16,
							Legend = "",
							ConvertedValue = "Est. " + theBase
						});

						foreach (var c in h.Values)
						{
							if (c.Amount > 0)
							{
								
								// Converts through USD as the USD-to-base rate times amount times
								// unit USD value. For example, 2 units at 3 USD with a rate of 0.9
								// gives 5.4 in EUR.
								var converted = ((double)DalsariaAPI.Instance.currentPortfolio.Rates["USD"][theBase]) * c.Amount * c.UnitUSDValue;
								// The dust test always measures in BTC, whatever base is chosen: a
								// line is kept when hide_dust is off or when its BTC value exceeds
								// 0.0000015.
								if (hideDust == false || (((double)DalsariaAPI.Instance.currentPortfolio.Rates["USD"]["BTC"]) * c.Amount * c.UnitUSDValue > 0.0000015))
								{
									// Amounts and converted values are formatted to at most six
									// decimals with trailing zeros dropped, so 0.12345678 shows as
									// 0.123457.
									_holdings.Add(
										new HoldingLine()
										{
											Name = c.Ticker,
											Height = 20,
											BackColor = Color.FromHex("32000000"),
											FontSz = 12,
											Legend = String.Format("{0:0.######}", c.Amount),
											ConvertedValue = String.Format("{0:0.######}", converted)
										}
									);
								}
							}
						}

						// Two spacer rows close each exchange: a 10-high tinted row, then a
						// 30-high transparent gap.
						_holdings.Add(
							new HoldingLine()
							{
								Name = "",
								Height = 10,
								BackColor = Color.FromHex("32000000"),
								FontSz = 18,
								Legend = "",
								ConvertedValue = ""
							}
						);
						_holdings.Add(
							new HoldingLine()
							{
								Name = "",
								Height = 30,
								BackColor = Color.Transparent,
								FontSz = 18,
								Legend = "",
								ConvertedValue = ""
							}
						);
					}
					PropertyHasChanged("Holdings");
				}
			}
			catch (Exception x)
			{
			}
		}
    }
}
