/*
 * View contract for setting compliance: list status options, set title and category label, enable
 * save, and close.
 */
namespace BrilaNor.Core.Presenters;

using System.Collections.Generic;
using BrilaNor.Core.Utils;

public interface ISetComplianceView
{
    void SetComplianceStatusOptions(List<ComplianceStatusViewModel> options);
    void Close();
    void SetSaveButtonEnabled(bool enabled);
    void SetCategoryLabel(XString categoryLabel);
    void SetTitle(string title);
    void SetAutomationId(string saveButtonId);
}
