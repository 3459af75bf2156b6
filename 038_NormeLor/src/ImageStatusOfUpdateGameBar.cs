namespace NormeLor
{
    // What the Game Bar update prompt shows beside the app and the widget: the spinner, a done mark or an error mark.
    public enum ImageStatusOfUpdateGameBar
    {
        Loading,
        Done,
        Error
    }
}
