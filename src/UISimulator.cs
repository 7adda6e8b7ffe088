/*
 * Lists the release builds known to S3Loader, one per line, marking the installed builds and the
 * one LauncherManager holds as selected. It also shows a playing indicator. SetParam accepts
 * either a play flag, which only toggles that indicator, or a SELECT control, which sets the
 * selected build and redraws the list.
 */
using System.Text;
using Amazon.S3.Model;
using UnityEngine;
using UnityEngine.UI;

// The screen after sign-in: the listed and installed simulator builds, the selected one, and
// whether a simulator runs.
public class UISimulator : Dialog
{
    public class SimulatorParam_PlaySimulator : Dialog.Param
    {
        public bool bPlay;

        public SimulatorParam_PlaySimulator(bool _bPlay)
        {
            bPlay = _bPlay;
        }
    }

    public class SimulatorParam_Control : Dialog.Param
    {
        public UIControl_Type type;
        /// <summary>
        /// Each constructor fills one of s3Object and strVersion, and the other stays null.
        /// </summary>
        public S3Object s3Object;
        public string strVersion;

        public SimulatorParam_Control(UIControl_Type _type, S3Object _s3Object)
        {
            type = _type;
            s3Object = _s3Object;
        }

        public SimulatorParam_Control(UIControl_Type _type, string _strVersion)
        {
            type = _type;
            strVersion = _strVersion;
        }
    }

    public Text m_txtList;
    public GameObject m_goPlaying;

    // A new screen shows no simulator running.
    public override void Initialize()
    {
        base.Initialize();
        m_goPlaying.SetActive(false);
    }

    public override void SetParam(Param _param)
    {
        base.SetParam(_param);

        if (_param is SimulatorParam_PlaySimulator play)
        {
            m_goPlaying.SetActive(play.bPlay);
        }
        else if (_param is SimulatorParam_Control control && control.type == UIControl_Type.SELECT)
        {
            LauncherManager launcher = LauncherManager.instance;
            // A given S3Object wins. Otherwise the first listed build whose version text equals
            // strVersion is chosen, or null when none matches, which clears the selection.
            launcher.m_SelectInstallVersion = control.s3Object ?? S3Loader.instance.m_ListReleaseVersions.Find(
                x => launcher.GetSimulatorVersion(launcher.GetSimulatorVersion(x)) == control.strVersion);
            Refresh();
        }
    }

    // One line a listed build: its version, "installed" and "selected" where they hold.
    public override void Refresh()
    {
        base.Refresh();

        LauncherManager launcher = LauncherManager.instance;
        StringBuilder sb = new StringBuilder();
        foreach (S3Object item in S3Loader.instance.m_ListReleaseVersions)
        {
            sb.Append(launcher.GetSimulatorVersion(launcher.GetSimulatorVersion(item)));
            if (launcher.SimulatorInstallCheck(item)) sb.Append(" installed");
            // With no selection the right side is null, so no line that has a key is marked.
            if (item.Key == launcher.m_SelectInstallVersion?.Key) sb.Append(" selected");
            sb.AppendLine();
        }
        m_txtList.text = sb.ToString();
    }
}
