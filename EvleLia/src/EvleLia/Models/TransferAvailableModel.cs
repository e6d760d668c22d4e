using System.ComponentModel;
using EvleLia.Helper;

namespace EvleLia.Models;

/// <summary>
/// One direction (upload or download) of an uploads and downloads row. Amount is what waits to be
/// transferred; TransferAmount is what the running (or last failed) transfer moves. The button
/// shows while either is above 0.
/// </summary>
public class TransferAvailableModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public TransferAvailableModel(long amount, long transferAmount)
    {
        Amount = amount;
        TransferAmount = transferAmount;
    }

    public long Amount { get; private set; }
    public long TransferAmount { get; private set; }
    public bool CriticalError { get; private set; }

    /// <summary>
    /// The button text: the amount in transfer while one runs, else the amount waiting.
    /// </summary>
    public string Display => SizeFormatter.FormatByteAmount(TransferAmount > 0 ? TransferAmount : Amount);

    /// <summary>
    /// The size shown beside the running transfer's name.
    /// </summary>
    public string SizeDisplay => SizeFormatter.FormatByteAmount(TransferAmount);

    public bool Available => Amount > 0 || TransferAmount > 0;

    private bool _enabled = true;
    public bool Enabled
    {
        get => _enabled;
        set
        {
            _enabled = value;
            OnPropertyChanged(nameof(Enabled));
        }
    }

    private Style? _buttonStyle;
    public Style? ButtonStyle
    {
        get => _buttonStyle;
        set
        {
            _buttonStyle = value;
            OnPropertyChanged(nameof(ButtonStyle));
        }
    }

    public void SetAmount(long amount)
    {
        Amount = amount;
        OnAmountsChanged();
    }

    public void SetTransferAmount(long transferAmount)
    {
        TransferAmount = transferAmount;
        OnAmountsChanged();
    }

    public void SetCriticalErrorStatus(bool criticalError)
    {
        CriticalError = criticalError;
        OnPropertyChanged(nameof(CriticalError));
    }

    private void OnAmountsChanged()
    {
        OnPropertyChanged(nameof(Amount));
        OnPropertyChanged(nameof(TransferAmount));
        OnPropertyChanged(nameof(Display));
        OnPropertyChanged(nameof(SizeDisplay));
        OnPropertyChanged(nameof(Available));
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
