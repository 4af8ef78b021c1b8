// Writes the detector stand-in of MtDetector.cs as the ML.NET model file stubs/MtDetector/MVIT_TN_10.zip (run from the root):
//   dotnet run stubs/MtDetector/MakeModel.cs
#:project MtDetector.csproj
#:property UseWPF=false
#:property PublishAot=false
using FAIS.Stubs.MtDetector;
using Microsoft.ML;

var ml = new MLContext();
var none = ml.Data.LoadFromEnumerable(new List<DetectorInput>());
var model = ml.Transforms.CustomMapping(new Detector().GetMapping(), Detector.Contract).Fit(none);
ml.Model.Save(model, null, "stubs/MtDetector/MVIT_TN_10.zip");
