/*
 * Tests the image service against the connection of a TestRepository. Each test opens the
 * repository in a using block so it is disposed at the end, gets the service from
 * ImageServiceFactory, and asserts on the keys and images the service returns. Keys for classes
 * come from GetKeyFromClass and images from GetImage. A fallback shows in the image's IsDefault
 * flag and its SuggestedFileName, and the overlay test first locks an instance through the
 * persistence service. FailingImageProvider throws from both methods, which checks that a broken
 * provider does not break GetImage.
 */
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
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// The image service gives the images of the classes of a repository from the stand-in
    /// plug-in's image provider, falls back to the default image provider and the built-in images,
    /// and gives the lock overlay; an invalid image key moniker.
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

                // These are classes of the repository's own schema. Each must give a non-default
                // image of exactly the requested size, so a provider that ignored the size or fell
                // back to the default would fail here.
                foreach (string className in new[] { "Folder", "Document", "Equipment", "Pump", "Valve" })
                {
                    // The key carries the requested size, and GetImage draws the image at that
                    // size.
                    ImageKey key = service.GetKeyFromClass(connection, PresentationSupport.Class(connection, className), new Size(32, 32), null);
                    ECImage image = service.GetImage(connection, key);
                    Assert.False(image.IsDefault);
                    Assert.Equal(new Size(32, 32), image.Image.Size);
                }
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
                // The class is added only to a schema built here, not to the repository's schema,
                // so no provider of the repository knows its key.
                CCLan other = new CCLan("Thing", false);
                otherSchema.AddClass(other);
                ImageKey otherKey = service.GetKeyFromClass(connection, other, new Size(32, 32), null);
                // The key's Type is the scheme part of its moniker, the text before "://". A
                // moniker without a scheme leaves Type null, as the last test shows.
                Assert.Equal("CCLanImage", otherKey.Type);
                Assert.Equal(new Size(32, 32), otherKey.Size);
                ECImage defaultClassImage = service.GetImage(connection, otherKey);
                Assert.True(defaultClassImage.IsDefault);
                Assert.Equal("DefaultClassImage", defaultClassImage.SuggestedFileName);
                Assert.Equal(new Size(32, 32), defaultClassImage.Image.Size);

                // Images of the repository the plug-in does not draw come from the default provider.
                ECImage pumpClass = service.GetImage(connection, new ImageKey("CCLanImage://StandInRepository:Pump", new Size(24, 24)));
                // Pump is a class of the repository, yet this hand-built key at 24 by 24 is
                // expected to give a default image scaled to the key's size.
                Assert.True(pumpClass.IsDefault);
                Assert.Equal(new Size(24, 24), pumpClass.Image.Size);
                // The schema and search-results monikers come from ImageKey's own helpers. Only
                // the suggested file name is checked, because it tells which built-in default
                // image was chosen.
                Assert.Equal("DefaultSchemaImage", service.GetImage(connection, new ImageKey(ImageKey.CreateCCFWorkImageMoniker(RepositoryQueries.Schema(connection)))).SuggestedFileName);
                Assert.Equal("SearchResultsImage", service.GetImage(connection, new ImageKey(ImageKey.CreateSearchResultsImageMoniker())).SuggestedFileName);

                // The image service's own class image key gets the built-in icons, small below a width of 24.
                Assert.Equal(new Size(16, 16), service.GetImage(connection, new ImageKey("ImageService://DefaultClassImage", new Size(20, 20))).Image.Size);
                // The threshold is on the width alone. A width of 20 gives the 16 by 16 icon,
                // while 24 by 16 gives 32 by 32 even though its height is only 16.
                Assert.Equal(new Size(32, 32), service.GetImage(connection, new ImageKey("ImageService://DefaultClassImage", new Size(24, 16))).Image.Size);
                // An unknown scheme and a null key both give null, not a default image.
                Assert.Null(service.GetImage(connection, new ImageKey("Unknown://Image")));
                Assert.Null(service.GetImage(connection, null));

                // A provider that fails is passed over.
                ImageService failing = ImageServiceFactory.GetPrivateService(new List<ImageProvider> { new FailingImageProvider() });
                // The private service has only the throwing provider. Getting a default image back
                // shows that the exception is caught and the fallback is used.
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
                // The node's moniker is the repository name, a colon and the instance id.
                NavNode readme = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:d-readme");
                // Before the lock is taken the node has no overlay.
                Assert.Null(service.GetOverlayImage(connection, readme, null));

                // The lock is obtained through the persistence service on the Document loaded by
                // id, with no comments and no load or write modifiers, so that the overlay below
                // depends on this step.
                PersistenceServiceFactory.GetService().ExecuteOperations(connection, RepositoryQueries.ById(connection, "Document", "d-readme"), null, OperationSequenceHelper.CreateSequence(PersistenceOperation.ObtainLock),
                    LoadModifiers.None, WriteModifiers.None, new BatchExecutionController<ICCLInstance>(false), null);

                ECImage overlay = service.GetOverlayImage(connection, readme, null);
                // The overlay key is a literal-image moniker built from the repository name.
                Assert.Equal("ECLiteralImage://StandInRepository-Locked", overlay.Key.Moniker);
                Assert.NotNull(overlay.Image);
                // The repository connection node gets no overlay, even while one of its instances
                // is locked.
                Assert.Null(service.GetOverlayImage(connection, NavigationServiceFactory.GetService().GetRepositoryConnectionNode(connection), null));
            }
        }

        [Fact]
        public void AMonikerWithoutASchemeNamesNoImage()
        {
            // "Folder" has no "://", so the key is created without error but keeps neither a type
            // nor a moniker.
            ImageKey invalid = new ImageKey("Folder");
            Assert.Null(invalid.Type);
            Assert.Null(invalid.Moniker);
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
                // Both methods throw, so every path into this provider fails.
                throw new InvalidOperationException("No image.");
            }

            public override ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, Size size, IExtendedParameters extendedParameters)
            {
                throw new InvalidOperationException("No key.");
            }
        }
    }
}
