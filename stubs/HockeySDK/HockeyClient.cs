// Stand-in for HockeySDK's HockeyClient and crash data (Microsoft.HockeyApp). Crash data is written
// to and read from local files as text; the HockeyApp service no longer exists, so nothing is sent.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.HockeyApp.Model;

namespace Microsoft.HockeyApp
{
    public interface IHockeyClient
    {
        string AppIdentifier { get; set; }
    }

    public partial class HockeyClient : IHockeyClient
    {
        private string _contactInfo;
        private Func<Exception, string> _descriptionLoader;

        public static IHockeyClient Current { get; } = new HockeyClient();

        public string AppIdentifier { get; set; }
        public string SdkVersion { get; set; }

        public void SetContactInfo(string user, string contact) => _contactInfo = $"{user} {contact}";

        public void SetExceptionDescriptionLoader(Func<Exception, string> descriptionLoader) => _descriptionLoader = descriptionLoader;

        public CrashData CreateCrashData(Exception exception, CrashLogInformation information)
        {
            var text = new StringBuilder()
                .AppendLine($"App: {AppIdentifier} {information.PackageName} {information.Version} (SDK {SdkVersion})")
                .AppendLine($"OS: {information.OperatingSystem} {information.Windows}")
                .AppendLine($"Contact: {_contactInfo}")
                .AppendLine(exception.ToString())
                .AppendLine(_descriptionLoader?.Invoke(exception));
            return new CrashData(text.ToString());
        }
    }
}

namespace Microsoft.HockeyApp.Model
{
    public class CrashLogInformation
    {
        public string OperatingSystem { get; set; }
        public string PackageName { get; set; }
        public string Version { get; set; }
        public string Windows { get; set; }
    }

    public class CrashData
    {
        public CrashData(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public void Serialize(Stream stream)
        {
            var bytes = Encoding.UTF8.GetBytes(Text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static CrashData Deserialize(Stream stream) => new CrashData(new StreamReader(stream, Encoding.UTF8).ReadToEnd());

        public Task SendDataAsync() => Task.FromException(new NotSupportedException("The HockeyApp service no longer exists; the crash data is not sent."));
    }
}
