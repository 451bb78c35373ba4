// Part of the stand-in repository plug-in: the images of its classes, drawn in code, and the overlay of locked instances.
using System.Collections.Generic;
using System.Drawing;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.Image;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace StandInRepository
{
    /// <summary>
    /// The image provider of the stand-in plug-in. It draws, at the size a key asks for, the images
    /// named "StandInRepository-Folder" (an open folder with the state "+Expanded"),
    /// "StandInRepository-Document", "StandInRepository-Equipment" and the overlay
    /// "StandInRepository-Locked"; a key gets the first of its candidate image names the provider
    /// draws. The key of a class names the nearest of the class and its base classes that has an
    /// image. Keys it draws no image for are left to other providers.
    /// </summary>
    [ECExtension]
    public class StandInImageProvider : BaseImageProvider
    {
        #region Fields

        /// <summary>
        /// The name of the overlay image of locked instances.
        /// </summary>
        private const string LockedOverlayName = "StandInRepository-Locked";

        private const string FolderImageName = "StandInRepository-Folder";
        private const string OpenFolderImageName = "StandInRepository-Folder+Expanded";
        private const string DocumentImageName = "StandInRepository-Document";
        private const string EquipmentImageName = "StandInRepository-Equipment";

        private static readonly List<string> s_imageNames = new List<string>
        {
            FolderImageName, OpenFolderImageName, DocumentImageName, EquipmentImageName, LockedOverlayName
        };

        #endregion

        #region ImageProvider Overrides

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        /// <summary>
        /// Returns the image of the first candidate name of the key the provider draws, at the
        /// key's size; null when it draws none of them.
        /// </summary>
        public override ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters)
        {
            if (imageKey == null || !IsImageMonikerTypeSupported(imageKey.Type))
            {
                return null;
            }
            foreach (string name in GetCandidateImageNames(imageKey))
            {
                if (s_imageNames.Contains(name))
                {
                    ECImage image = new ECImage(imageKey, Draw(name, imageKey.Size));
                    image.SuggestedFileName = name;
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the key of the image of the nearest of the class and its base classes that
        /// has one, at the given size; null when none has.
        /// </summary>
        public override ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, Size size, IExtendedParameters extendedParameters)
        {
            for (ICCLan current = ccLan; current != null; current = GetFirstBaseClass(current))
            {
                if (current.Schema != null && s_imageNames.Contains(current.Schema.Name + "-" + current.Name))
                {
                    return new ImageKey(ImageKey.CreateCCLanImageMoniker(current), size);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the lock overlay for an item naming an instance of the repository that is
        /// locked; null for others.
        /// </summary>
        public override ECImage GetOverlayImage(RepositoryConnection connection, AUIDisplayItem item, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (item == null || !RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            lock (hierarchy.Store)
            {
                StoredInstance stored = hierarchy.Find(item.Key);
                if (stored == null || stored.LockState == LockState.NoLock)
                {
                    return null;
                }
            }
            return GetImage(connection, new ImageKey(ImageKey.CreateECLiteralImageMoniker(LockedOverlayName)), extendedParameters);
        }

        #endregion

        #region Drawing

        private static ICCLan GetFirstBaseClass(ICCLan ccLan)
        {
            foreach (ICCLan baseClass in ccLan.BaseClasses)
            {
                return baseClass;
            }
            return null;
        }

        /// <summary>
        /// Draws the image of the name on a transparent bitmap of the size.
        /// </summary>
        private static Bitmap Draw(string name, Size size)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            float w = size.Width;
            float h = size.Height;
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Transparent);
                switch (name)
                {
                    case FolderImageName:
                        graphics.FillRectangle(Brushes.Goldenrod, 0, h * 0.15f, w * 0.45f, h * 0.2f);
                        graphics.FillRectangle(Brushes.Gold, 0, h * 0.3f, w, h * 0.6f);
                        break;
                    case OpenFolderImageName:
                        graphics.FillRectangle(Brushes.Goldenrod, 0, h * 0.15f, w * 0.45f, h * 0.75f);
                        graphics.FillPolygon(Brushes.Gold, new PointF[]
                        {
                            new PointF(w * 0.2f, h * 0.4f), new PointF(w, h * 0.4f), new PointF(w * 0.8f, h * 0.9f), new PointF(0, h * 0.9f)
                        });
                        break;
                    case DocumentImageName:
                        graphics.FillRectangle(Brushes.White, w * 0.2f, h * 0.05f, w * 0.6f, h * 0.9f);
                        graphics.DrawRectangle(Pens.Gray, w * 0.2f, h * 0.05f, w * 0.6f, h * 0.9f);
                        for (float y = h * 0.3f; y < h * 0.8f; y += h * 0.15f)
                        {
                            graphics.DrawLine(Pens.Gray, w * 0.3f, y, w * 0.7f, y);
                        }
                        break;
                    case EquipmentImageName:
                        graphics.FillEllipse(Brushes.SteelBlue, w * 0.1f, h * 0.1f, w * 0.8f, h * 0.8f);
                        graphics.FillEllipse(Brushes.White, w * 0.35f, h * 0.35f, w * 0.3f, h * 0.3f);
                        break;
                    default:
                        graphics.FillRectangle(Brushes.DarkRed, w * 0.5f, h * 0.6f, w * 0.45f, h * 0.35f);
                        graphics.DrawArc(Pens.DarkRed, w * 0.58f, h * 0.4f, w * 0.3f, h * 0.4f, 180, 180);
                        break;
                }
            }
            return bitmap;
        }

        #endregion
    }
}
