using System;
using System.IO;
using System.Net.Mail;

namespace Common.Error
{
    /// <summary>
    /// Writes a mail message to a .eml file that a mail client opens as a draft.
    /// </summary>
    public static class MailUtility
    {
        /// <summary>
        /// Creates the file's folder if needed. With addUnsentHeader the file carries
        /// "X-Unsent: 1", which makes the mail client open it as an unsent message.
        /// </summary>
        public static void Save(MailMessage message, string fileName, bool addUnsentHeader)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string pickup = Path.Combine(folder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(pickup);
            if (addUnsentHeader)
            {
                message.Headers["X-Unsent"] = "1";
            }
            using (SmtpClient client = new SmtpClient())
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = pickup;
                client.Send(message);
            }
            File.Delete(fileName);
            File.Move(Directory.GetFiles(pickup)[0], fileName);
            Directory.Delete(pickup);
        }
    }
}
