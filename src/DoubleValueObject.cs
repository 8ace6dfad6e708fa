/*
 * Keeps a double and its two-decimal text form in step for display, raising change notifications
 * for both properties. Setting either property rewrites the other, and bad text or
 * Constants.dNotAvailable sets the value to that constant and the text to the "n.a." marker.
 */
namespace CallaRel.Pages
{
	using System;
	using System.ComponentModel;

	using VDT.BasicApplicationLayer.Defines;
	using VDT.BasicApplicationLayer.IO.Logging;

	/// <summary>
	/// Klasse zum Anzeigen von Drehzahlen im Kopfbereich von Messeinheiten
	/// </summary>
	public class DoubleValueObject : INotifyPropertyChanged
	{
		/// ***> Definitions <***

		#region --> PropertyChanged Events & Methodes <--

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String info)
		{
			// Copying nothing here means a handler removed between the check and the call is still
			// used.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion
		
		#region --> local variables <--

		private string NAKennung = "n.a.";
		private string strFormatedValue;
		private double dValue;

		#endregion
		
		/// -------------------------------------------------------------------
		
		/// ***> Methods <***
		
		#region --> Konstruktor<--
		
		public DoubleValueObject()
		{
			LoadKonstruktor();
		}
		private void LoadKonstruktor()
		{
			dValue = Constants.dNotAvailable; 
			strFormatedValue = NAKennung;
		}
		#endregion
		
		#region --> Properties <--

		public string FormatedValue
		{
			get { return strFormatedValue;}
			set 
			{
				try
				{
					// A null input throws here and falls into the catch, giving the "n.a." state.
					value = value.Trim();
					
					// new value set? 
					if (value != strFormatedValue)   // ja !
					{
						// Parsing follows the current culture's decimal separator; unparsable text
						// throws into the catch.
						double dValueTmp = Convert.ToDouble(value);
						if (dValueTmp != Constants.dNotAvailable) // ok
						{
							dValue = dValueTmp;
							// Rounds the text only, e.g. 1.5 becomes "1.50" while dValue stays
							// 1.5.
							strFormatedValue = dValue.ToString("0.00");
						}
						else // nein !
						{
							dValue = Constants.dNotAvailable; // n.a.-Kennzeichnung
							strFormatedValue = NAKennung;
						}
					}
				}
				catch (Exception ex)
				{
					Logger log = new Logger();
					log.Log(ex);
					dValue = Constants.dNotAvailable;
					strFormatedValue = NAKennung;
				}
				NotifiyPropertyChanged();
				
			} // end FormatedValue
		}
		
		public double Value
		{
			get { return dValue;}
			set
			{
				try
				{
					// Unchanged values return without notifying.
					if (value != dValue) // ja !
					{
						dValue = value;
						strFormatedValue = dValue.ToString("0.00");
						NotifiyPropertyChanged();
					}						
				}
				catch (Exception ex)
				{
					Logger log = new Logger();
					log.Log(ex);
					dValue = Constants.dNotAvailable;
					strFormatedValue = NAKennung;
				}
			}
		}
		
		#endregion
		
		#region --> Methodes <--
		
		// setzt einen Wert in der GUI
		private void NotifiyPropertyChanged()
		{
			// Both names are raised because both properties come from the same fields.
			NotifyPropertyChanged("FormatedValue");
			NotifyPropertyChanged("Value");
		}

		#endregion
	}
}
