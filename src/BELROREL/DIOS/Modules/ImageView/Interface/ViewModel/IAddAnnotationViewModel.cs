namespace BELROREL.DIOS.Modules.ImageView.Interface.ViewModel
{
    /// <summary>
    /// What AddAnnotationView asks of its view model: the chosen annotation, then adding it.
    /// </summary>
    public interface IAddAnnotationViewModel
    {
        string Annotation { get; set; }

        void TriggerAddAnnotationEvent();
    }
}
