/*
 * Runs the startup sequence on the splash scene one step after another: save and check legal
 * approval, make sure a language is chosen and translations are loaded, show the privacy popup if
 * needed, start install tracking, then load the game. The steps that wait for the user return
 * tasks fulfilled by UI events, so the chain pauses until the selector or the popup reports back.
 */
using Ralbevel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Preloader : MonoBehaviour
{
    public LanguageSelector langSelector;
    public PrivacyPolicyPopup privacyPolicyPopup;
    public SplashScreenHintTextChooser hintTextChooser;

    private void Awake()
    {
        Debug.Log( "Start Preload" );

        CheckIfPrivacyPolicyApprovalNeeded()
            .AndThenAsync( EnsureLanguageIsChosen )
            .AndThenAsync( EnsurePrivacyPolicyApproved )
            .AndThenAsync( StartInstallTracker )
            .AndThen( StartLoadingGame );
    }

    private CoroutineTask CheckIfPrivacyPolicyApprovalNeeded()
    {
        // A failure to save the approval is logged and then swallowed by Catch, so the approval
        // check still runs.
        return LegalDocs.instance.SaveApprovalInBackendIfChanged()
              .LogAndRethrowException( "saving privacy policy approval in backend" ).Catch( delegate { } )
              .TransformAsync( delegate { return LegalDocs.instance.CheckIfPrivacyPolicyApprovalIsNeeded(); } )
              .AndThen( delegate( LegalDocs.ApprovalRequirement? result )
              {
                  privacyPolicyPopup.approvalRequirement = result;
              } );
    }

    /// <summary>
    /// Waits for onApproved only when the popup must be shown; either way the popup is deactivated
    /// once the task completes.
    /// </summary>
    private CoroutineTask EnsurePrivacyPolicyApproved()
    {
        var promise = new Promise();
        if( privacyPolicyPopup.needsToBeShown )
        {
            privacyPolicyPopup.gameObject.SetActive( true );
            privacyPolicyPopup.onApproved += promise.Fulfill;
        }
        else
        {
            promise.Fulfill();
        }
        return promise.task.AndThen( delegate { privacyPolicyPopup.gameObject.SetActive( false ); } );
    }

    private CoroutineTask EnsureLanguageIsChosen()
    {
        var promise = new Promise();
        Player.LoadLanguageCodeFromSettings();
        // The selector is shown only when no language is saved and a selector is assigned;
        // otherwise translations load straight away.
        if( Player.languageCode == string.Empty && langSelector != null )
        {
            Debug.Log( "Show languages" );
            langSelector.Show();
            langSelector.languageSelected += promise.Fulfill;
        }
        else
        {
            promise.Fulfill();
        }
        return promise.task.AndThen( delegate
        {
            Translate.instance.LoadTranslations();
            Debug.Log( "Translations loaded" );
        } );
    }

    /// <summary>
    /// Tracking errors are logged, but this step always succeeds, so loading continues.
    /// </summary>
    private CoroutineTask StartInstallTracker()
    {
        try
        {
            InstallTracker.TrackInstallation();
        }
        catch( System.Exception e )
        {
            Debug.LogException( e );
        }

        return CoroutineTask.Successful();
    }

    private void StartLoadingGame()
    {
        Analytics.instance.EnableUnlessOptedOut();
        hintTextChooser.ShowRandomHintText();
        Loader.StartOrGetLoadingTask()
              .LogAndRethrowException( "loading game" )
              .WhenSucceededOrFailed( delegate
              {
                  Debug.Log( "Loader is ready, loading game scene" );
                  Destroy( gameObject );
                  SplashScreenHintDatabase.instance.MaybeDownloadNewHintsFromServerAsync( Player.languageCode );
                  SceneManager.LoadScene( "Game" );
              } );
    }
}
