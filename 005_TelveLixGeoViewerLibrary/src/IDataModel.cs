/*
 * A property-change-notifying data model contract bundling project settings, map record, layer
 * tree, command stack, gradient range, magnification limits, UI mode and active viewer, plus
 * gradient updates, initialization, saving with a viewer, and grid conversion to image coordinates
 * at a given magnification.
 */
using System.ComponentModel;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
  public interface IDataModel : INotifyPropertyChanged
  {
    ProjectSettings ProjectSettings { get; }

    MapRecord MapRecord { get; }

    LayerTreeManager LayerManager { get; }

    CommandStack CommandStack { get; }

    GradientData GradientRange { get; set; }

    double MaxMapMag { get; set; }

    double MinMapMag { get; set; }

    LTIViewerAction CurrentUIMode { get; set; }

    LTIViewerType ActiveViewer { get; set; }

    string NewGroupName { get; }

    bool DoAutoHome { get; set; }

    void UpdateGradientStatically(double min, double max);

    /// <summary>
    /// The parameterless overload takes no bounds, unlike the static and dynamic updates that take
    /// a min and max.
    /// </summary>
    void UpdateGradientDynamically(double min, double max);

    void UpdateGradientDynamically();

    void Initialize();

    string Save(string path, bool persistProjectSettings, IViewer viewerNexus);

    GridDefinitionInterface toImageCoords(IViewer2D viewer, double mag);
  }
}
