/*
 * Pairs a Google account id with a Google Drive folder URL.
 */
namespace Dalrotix.Common.Google.GoogleSheets
{
    public class GoogleSheetsSettings
    {
        public int GoogleAccountId { get; set; }

        public string GoogleDriveFolderUrl { get; set; }
    }
}
