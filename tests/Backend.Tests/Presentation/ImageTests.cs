using System;
using System.Collections.Generic;
using System.Drawing;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation.Image;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// I1: the image service gives the images of the classes of a repository and of its navigation
    /// nodes from the stand-in plug-in's image provider, falls back to the default image provider
    /// and the built-in images, and gives the lock overlay; image keys and their monikers.
    /// </summary>
    public class ImageTests
    {
        [Fact]
        public void EachClassOfTheRepositoryGetsAnImageFromThePlugIn()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ImageService service = ImageServiceFactory.GetService();

                foreach (string className in new[] { "Folder", "Document", "Equipment", "Pump", "Valve" })
                {
                    ImageKey key = service.GetKeyFromClass(connection, PresentationSupport.Class(connection, className), new Size(32, 32), null);
                    ECImage image = service.GetImage(connection, key);
                    Assert.False(image.IsDefault);
                    Assert.Equal(new Size(32, 32), image.Image.Size);
                }

                // A class without an image of its own has the key of its base class's image.
                ImageKey pump = service.GetKeyFromClass(connection, PresentationSupport.Class(connection, "Pump"), new Size(16, 16), null);
                Assert.Equal("CCLanImage://StandInRepository:Equipment", pump.Moniker);
                Assert.Equal(new Size(16, 16), service.GetImage(connection, pump).Image.Size);

                // Navigation nodes name their images by state: an open folder when expanded.
                NavNode projects = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:f-projects");
                Assert.Equal("CCLInstanceImage://StandInRepository:Folder+Expanded", projects.ExpandedImageID);
                ECImage expanded = service.GetImage(connection, new ImageKey(projects.ExpandedImageID));
                ECImage collapsed = service.GetImage(connection, new ImageKey(projects.CollapsedImageID));
                Assert.NotEqual(Pixels(expanded.Image), Pixels(collapsed.Image));
                Assert.Equal(Pixels(collapsed.Image), Pixels(service.GetImage(connection, new ImageKey("CCLanImage://StandInRepository:Folder")).Image));
            }
        }

        [Fact]
        public void KeysAndImagesNoProviderKnowsFallBackToTheDefaultProviderAndTheBuiltInImages()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ImageService service = ImageServiceFactory.GetService();

                // A class of another schema: the default provider's class key at the size asked
                // for, whose image is the default class image.
                CCFWork otherSchema = new CCFWork("Other", 1, 0, "oth");
                CCLan other = new CCLan("Thing", false);
                otherSchema.AddClass(other);
                ImageKey otherKey = service.GetKeyFromClass(connection, other, new Size(32, 32), null);
                Assert.Equal("CCLanImage", otherKey.Type);
                Assert.Equal(new Size(32, 32), otherKey.Size);
                ECImage defaultClassImage = service.GetImage(connection, otherKey);
                Assert.True(defaultClassImage.IsDefault);
                Assert.Equal("DefaultClassImage", defaultClassImage.SuggestedFileName);
                Assert.Equal(new Size(32, 32), defaultClassImage.Image.Size);

                // Images of the repository the plug-in does not draw come from the default provider.
                ECImage pumpClass = service.GetImage(connection, new ImageKey("CCLanImage://StandInRepository:Pump", new Size(24, 24)));
                Assert.True(pumpClass.IsDefault);
                Assert.Equal(new Size(24, 24), pumpClass.Image.Size);
                Assert.Equal("DefaultSchemaImage", service.GetImage(connection, new ImageKey(ImageKey.CreateCCFWorkImageMoniker(PresentationSupport.Schema(connection)))).SuggestedFileName);
                Assert.Equal("SearchResultsImage", service.GetImage(connection, new ImageKey(ImageKey.CreateSearchResultsImageMoniker())).SuggestedFileName);

                // The image service's own class image key gets the built-in icons, small below a width of 24.
                Assert.Equal(new Size(16, 16), service.GetImage(connection, new ImageKey("ImageService://DefaultClassImage", new Size(20, 20))).Image.Size);
                Assert.Equal(new Size(32, 32), service.GetImage(connection, new ImageKey("ImageService://DefaultClassImage", new Size(24, 16))).Image.Size);
                Assert.Null(service.GetImage(connection, new ImageKey("Unknown://Image")));
                Assert.Null(service.GetImage(connection, null));

                // A provider that fails is passed over.
                ImageService failing = ImageServiceFactory.GetPrivateService(new List<ImageProvider> { new FailingImageProvider() });
                Assert.True(failing.GetImage(connection, new ImageKey("CCLanImage://StandInRepository:Folder")).IsDefault);
            }
        }

        [Fact]
        public void LockedInstancesGetTheLockOverlay()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ImageService service = ImageServiceFactory.GetService();
                NavNode readme = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:d-readme");
                Assert.Null(service.GetOverlayImage(connection, readme, null));

                PersistenceServiceFactory.GetService().ExecuteOperations(connection, PresentationSupport.ById(connection, "Document", "d-readme"), null, OperationSequenceHelper.CreateSequence(PersistenceOperation.ObtainLock),
                    LoadModifiers.None, WriteModifiers.None, new BatchExecutionController<ICCLInstance>(false), null);

                ECImage overlay = service.GetOverlayImage(connection, readme, null);
                Assert.Equal("ECLiteralImage://StandInRepository-Locked", overlay.Key.Moniker);
                Assert.NotNull(overlay.Image);
                Assert.Null(service.GetOverlayImage(connection, NavigationServiceFactory.GetService().GetRepositoryConnectionNode(connection), null));
            }
        }

        [Fact]
        public void ImageKeyMonikersAreCreatedAndParsed()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCLan folder = PresentationSupport.Class(repository.Connection, "Folder");

                string moniker = ImageKey.CreateCCLanImageMoniker(folder, "Selected", "Expanded");
                Assert.Equal("CCLanImage://StandInRepository:Folder+Expanded+Selected", moniker);
                ImageKey key = new ImageKey(moniker, new Size(32, 32));
                Assert.Equal("CCLanImage", key.Type);
                Assert.Equal("StandInRepository:Folder+Expanded+Selected", key.ID);
                Assert.Equal(moniker, key.Moniker);

                Assert.Equal("CCLRelationshipClassImage://StandInRepository:FolderInFolder",
                    ImageKey.CreateCCLRelationshipClassImageMoniker((ICCLRelationshipClass)PresentationSupport.Class(repository.Connection, "FolderInFolder")));
                Assert.Equal("CCLInstanceImage://StandInRepository:Folder+Collapsed",
                    ImageKey.CreateCCLInstanceImageMoniker(PresentationSupport.Load(repository.Connection, "Folder", "f-alpha"), "Collapsed"));
                Assert.Equal("ECPropertyImage://StandInRepository.01.00:Folder--Name", ImageKey.CreateECPropertyImageMoniker(folder, folder["Name"]));
                Assert.Equal("ECLiteralImage://Logo", ImageKey.CreateECLiteralImageMoniker("Logo"));

                // A moniker without "://" names no image.
                ImageKey invalid = new ImageKey("Folder");
                Assert.Null(invalid.Type);
                Assert.Null(invalid.Moniker);
                Assert.Throws<ArgumentNullException>(() => new ImageKey(null, "id"));
            }
        }

        private static List<int> Pixels(Image image)
        {
            Bitmap bitmap = (Bitmap)image;
            List<int> pixels = new List<int>();
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    pixels.Add(bitmap.GetPixel(x, y).ToArgb());
                }
            }
            return pixels;
        }

        /// <summary>An image provider of the tests whose every call fails.</summary>
        private class FailingImageProvider : ImageProvider
        {
            public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
            {
                return new ECPluginIdentifier("FailingImageProvider", "Failing image provider", 1, 0);
            }

            public override ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters)
            {
                throw new InvalidOperationException("No image.");
            }

            public override ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, Size size, IExtendedParameters extendedParameters)
            {
                throw new InvalidOperationException("No key.");
            }
        }
    }
}
