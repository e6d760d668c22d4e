/*
 * Records one transfer by one project user: name, email and device, plus transfer type, status and
 * date. Every value, the date included, is text and cannot change after construction.
 * ProjectUserUsageRetrieveLocal builds these from database rows.
 */
using GalmeFen.Helper;

namespace GalmeFen.Models;

public class ProjectUserUsageModel
{
    #region Constructor

    public ProjectUserUsageModel(string _name, string _email, string _deviceName, string _transferType, string _transferStatus, string _transferDate)
    {
        Name = _name;
        Email = _email;
        DeviceName = _deviceName;
        TransferType = _transferType;
        TransferStatus = _transferStatus;
        TransferDate = _transferDate;
    }

    #endregion

    #region Properties

    public string Name { get; private set; }

    public string Email { get; private set; }

    public string DeviceName { get; private set; }

    public string TransferType { get; private set; }

    public string TransferStatus { get; private set; }

    public string TransferDate { get; private set; }

    #endregion
}
