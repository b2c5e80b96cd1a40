/*
 * Manages the images held in the images configuration database. Product images are linked to drink
 * articles by their Id. System images (background, header, screensaver, self-service login) exist
 * once as a shared entry (OwnerModuleNr 0) and optionally as a module-local override per module.
 * Reads go through the typed reservoir, and writes go through Alter, Insert and Delete of the base
 * controller. DeleteImages and DeleteImagesAndVacuum end a batch of deletions with a single SQLite
 * vacuum of the CONFIG_IMAGES connection. The size checks only evaluate an image or a list of
 * SystemImageChange objects and write nothing, while SaveSystemImages applies such a list.
 */
using ObsaTra.DataManager;
using ObsaTra.Model.Data;
using ObsaTra.Model.DataFactory;
using ObsaTra.Model.Reservoir;
using ObsaTra.Model.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObsaTra.Model.DataCtl
{
    public class SmartImageCtl : SmartProductCtl
    {
        // Maximale Größe des ScreenSaver-Logos in KB.
        internal const int PRODUCT_IMAGE_MAX_EDGE = 200;

        // Erste Version, die modul-lokale System-Images unterstützt.
        internal const string MODULE_IMAGES_MIN_VERSION = "65.0.4";

        // Notfall-Limit: Vielfaches der normalen Maximalgröße, ab dem ein Image abgelehnt wird.
        internal const int MAX_IMAGE_SIZE_OVERRUN_FACTOR = 5;

        // ImageTypes der System-Images.
        internal static readonly ImageType[] MANDATORY_SYSTEM_IMAGE_TYPES = new ImageType[]
        {
            ImageType.BACKGROUND_IMAGE,
            ImageType.SCREENSAVER_LOGO,
            ImageType.HEADER_LOGO
        };

        /// <summary>
        /// The order of this array sets the order of the list from GetSystemImages. Unlike
        /// MANDATORY_SYSTEM_IMAGE_TYPES, it also includes SELF_SERVICE_LOGIN.
        /// </summary>
        internal static readonly ImageType[] SYSTEM_IMAGE_TYPES = new ImageType[]
        {
            ImageType.BACKGROUND_IMAGE,
            ImageType.SELF_SERVICE_LOGIN,
            ImageType.SCREENSAVER_LOGO,
            ImageType.HEADER_LOGO
        };

        // Änderung eines System-Images beim Speichern des Importdialogs.
        internal sealed class SystemImageChange
        {
            internal ImageType Type { get; }
            internal SystemImageChangeKind Kind { get; }
            internal string ImageBase64 { get; } //nur bei SET_SHARED/SET_MODULE

            /// <summary>
            /// All three values are fixed at construction. ImageBase64 may be null for USE_DEFAULT,
            /// and GetImageFileSizeWarning counts a null image as an empty string.
            /// </summary>
            internal SystemImageChange(ImageType type, SystemImageChangeKind kind, string imageBase64)
            {
                Type = type;
                Kind = kind;
                ImageBase64 = imageBase64;
            }
        }

        internal enum SystemImageChangeKind
        {
            SET_SHARED,   //Eintrag wird anwendungsweit gespeichert (OwnerModuleNr = 0)
            SET_MODULE,   //Eintrag wird modul-lokal gespeichert (OwnerModuleNr = moduleNr)
            USE_DEFAULT   //modul-lokaler Eintrag wird gelöscht (Fallback auf Shared); ohne modul-lokalen Eintrag = kein Fehler
        }

        public SmartImageCtl(ImageFactory smartFactory, SmartImageReservoir smartReservoir)
        {
            this.SetReservoir(smartReservoir);
            this.SetFactory(smartFactory);
        }

        #region Überschriebene Methoden
        /// <summary>
        /// Alter calls from SaveImage and SaveSystemImage are routed through here to AlterByIndex
        /// of the base controller.
        /// </summary>
        internal override bool Alter(SmartProduct smartProduct)
        {
            return this.AlterByIndex(smartProduct);
        }
        #endregion

        #region Getter/Setter
        //Gibt den Reservoir typisiert zurück
        internal SmartImageReservoir GetReservoir()
        {
            // The as-cast yields null instead of throwing when the stored reservoir is of another
            // type.
            return this.smartReservoir as SmartImageReservoir;
        }
        #endregion

        #region Public Methoden
        internal string GetImageBase64(int imageId)
        {
            // Key1 is always 0 in this class, so images are addressed by Id alone.
            SmartImage image = this.GetReservoir().GetSmartProduct(new DBKey(0, imageId), false);
            // Returns null both for an unknown Id and for an image whose Base64 text is null or
            // empty, so callers need only one check.
            if (image == null || String.IsNullOrEmpty(image.Image))
            {
                return null;
            }
            return image.Image;
        }

        internal SmartImage GetSmartImage(int imageId)
        {
            return this.GetReservoir().GetSmartProduct(new DBKey(0, imageId), true);
        }

        internal bool DeleteImage(int imageId)
        {
            // An unknown Id returns false without touching any drink article.
            SmartImage image = this.GetReservoir().GetSmartProduct(new DBKey(0, imageId), true);

            if (image == null)
            {
                return false;
            }

            bool result = this.Delete(image);

            // UnassignImage stands left of && and always runs, whatever the delete returned. The
            // result is true only if both succeed. No vacuum runs here; DeleteImages runs it once
            // for a whole batch.
            return this.GetDataLoader().GetDrinkArticleCtl().UnassignImage(imageId) && result;
        }

        internal List<SmartImage> GetProductImages(bool onlyUnused)
        {
            if (!onlyUnused)
            {
                // With onlyUnused false, every PRODUCT_IMAGE is returned, whether or not an
                // article references it.
                return GetReservoir().GetSmartProducts(ImageType.PRODUCT_IMAGE);
            }
            return GetUnusedImages();
        }

        internal List<SmartImage> GetUnusedImages()
        {
            // Ids come only from articles eligible for images. The HashSet drops duplicate Ids and
            // keeps each membership test cheap during filtering.
            HashSet<int> usedImageIds = new HashSet<int>(
                GetDataLoader().GetDrinkArticleCtl().GetArticlesEligibleForImages().Select(article => article.ImageId)
            );
            // Only PRODUCT_IMAGE entries are filtered, so system images never appear as unused.
            return GetReservoir().GetSmartProducts(ImageType.PRODUCT_IMAGE)
                                .Where(image => !usedImageIds.Contains(image.Id))
                                .ToList();
        }

        internal List<int> GetUnusedImageIds()
        {
            return GetUnusedImages().Select(image => image.Id).ToList();
        }

        internal string ExtractImageSource(string taltanorFileName)
        {
            // Unpacks the given tar.bz2 file into a temporary folder, passing a fresh time stamp
            // from the data loader factory, and returns the string FileUtilities yields.
            return FileUtilities.ExtractTarBZip2ToTempFolder(taltanorFileName, DataLoaderFactory.Instance.CreateNewTimeStamp());
        }

        internal bool DeleteImages(List<int> imageIds)
        {
            if (imageIds == null || imageIds.Count == 0)
            {
                // A null or empty list counts as success and skips the vacuum.
                return true;
            }

            bool result = true;

            foreach (int imageId in imageIds)
            {
                // &= keeps deleting after a failure, so every Id is attempted. The result is false
                // if any single DeleteImage failed.
                result &= DeleteImage(imageId);
            }


            // The vacuum runs once after the loop to reclaim the space of all deleted rows.
            DBUtilities.Vacuum(DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_IMAGES, 0).SQLiteConnection);

            return result;
        }

        internal int SaveImage(string imageBase64, int imageId, ImageType imageType)
        {
            // Lookup is by Id only. When the entry exists, the else branch keeps its stored Type
            // even if imageType differs.
            SmartImage smartImage = this.GetReservoir().GetSmartProduct(new DBKey(0, imageId), true);

            if (smartImage == null)
            {
                // A new entry is created only when the lookup returns null. Both branches stamp
                // the cloud time with the current UTC Unix seconds and store through Alter.
                smartImage = new SmartImage
                {
                    Image = imageBase64,
                    Type = imageType,
                    GlobalProdId = 0
                };
                smartImage.SetCloudTS(Convert.ToInt32(ObsaTra.Model.DBUtilities.ToUnixTimeUTC(DateTime.Now)));
                Alter(smartImage);
            }
            else //Wenn das Image schon vorhanden ist, kann es direkt aktualisiert werden.
            {
                smartImage.Image = imageBase64;
                smartImage.SetCloudTS(Convert.ToInt32(ObsaTra.Model.DBUtilities.ToUnixTimeUTC(DateTime.Now)));
                Alter(smartImage);
            }

            // Returns the Id the object carries after Alter.
            return smartImage.Id;
        }

        // Maximale Dateigröße eines Bildes in KB (soft limit)
        internal static int GetMaxImageSizeKb(ImageType type)
        {
            // ScreenSaver-Logo: kleinere Grenze.
            if (type == ImageType.SCREENSAVER_LOGO)
                return PRODUCT_IMAGE_MAX_EDGE;

            // Every type other than SCREENSAVER_LOGO, product images included, gets 300 KB, which
            // is 307,200 Base64 characters.
            return 300;
        }

        //Aktive Datenbank unterstützt modul-lokale System-Images (ObsaTra-Version >= 65.0.4)?
        internal bool SupportsModuleImages()
        {
            // The major version test short-circuits: below 65 the full version string is not
            // compared. For 65 and above, the version must rank at or above 65.0.4 according to
            // DBUtilities.CompareVersion.
            return DataLoaderFactory.Instance.GetMajorVersion() >= 65
                && DBUtilities.CompareVersion(DataLoaderFactory.Instance.GetVersion(true), MODULE_IMAGES_MIN_VERSION) >= 0;
        }

        //Systembild eines Typs und Besitzer-Moduls aus dem Reservoir
        private SmartImage FindSystemImage(ImageType type, short ownerModuleNr)
        {
            // If the reservoir holds several images of this type with the same owner,
            // LastOrDefault picks the last one in the returned list. Returns null when none match.
            return GetReservoir().GetSmartProducts(type).LastOrDefault(x => x.OwnerModuleNr == ownerModuleNr);
        }

        //Shared-Systembild (OwnerModuleNr = 0) eines Typs - unabhängig vom Benutzer-Modul
        internal SmartImage GetSharedSystemImage(ImageType type)
        {
            return FindSystemImage(type, 0);
        }

        //Modul-lokales Systembild (OwnerModuleNr = moduleNr) eines Typs; null, bei moduleNr = 0 oder nicht vorhanden
        internal SmartImage GetModuleSystemImage(ImageType type, short moduleNr)
        {
            // Module 0 denotes the shared owner, so a request for module 0 returns null instead of
            // the shared entry.
            return moduleNr == 0 ? null : FindSystemImage(type, moduleNr);
        }

        //Systembild für Benutzer-Modul = modul-lokales Image mit Shared-Fallback
        internal SmartImage GetSystemImage(ImageType type, short moduleNr)
        {
            // Example: module 3 with its own HEADER_LOGO gets that image. For BACKGROUND_IMAGE
            // without a module entry it gets the shared one. The result is null only if neither
            // exists.
            return GetModuleSystemImage(type, moduleNr) ?? GetSharedSystemImage(type);
        }

        //Aktuell wirksame System-Images je Typ für ein Benutzer-Modul
        internal List<SmartImage> GetSystemImages(short moduleNr)
        {
            // Types with neither a module image nor a shared image are dropped, so the list holds
            // at most four images.
            return SYSTEM_IMAGE_TYPES.Select(type => GetSystemImage(type, moduleNr))
                                     .Where(x => x != null)
                                     .ToList();
        }

        //Speichert die am Importdialog vorgenommenen Änderungen der System-Images; true, wenn alles gespeichert wurde.
        internal bool SaveSystemImages(short moduleNr, IEnumerable<SystemImageChange> changes)
        {
            bool result = true;
            List<SmartImage> orphanedModuleImages = new List<SmartImage>();

            // SET_SHARED and SET_MODULE are written immediately, in the order of changes.
            // USE_DEFAULT only collects the module image, so all its deletions and one vacuum
            // happen after the loop. With moduleNr 0, SET_MODULE writes the shared image and
            // USE_DEFAULT finds nothing to delete.
            foreach (SystemImageChange change in changes)
            {
                switch (change.Kind)
                {
                    case SystemImageChangeKind.SET_SHARED:
                        // A returned Id of int.MinValue counts as a failed save. &= keeps
                        // processing the remaining changes after a failure.
                        result &= SaveSystemImage(change.ImageBase64, change.Type, 0) != int.MinValue;
                        break;
                    case SystemImageChangeKind.SET_MODULE:
                        result &= SaveSystemImage(change.ImageBase64, change.Type, moduleNr) != int.MinValue;
                        break;
                    case SystemImageChangeKind.USE_DEFAULT:
                        //Shared-Bild bleibt unverändert; evtl. überschreibendes modul-lokales Bild wird gelöscht
                        AddIfNotNull(orphanedModuleImages, GetModuleSystemImage(change.Type, moduleNr));
                        break;
                }
            }

            // An empty list returns true without a vacuum.
            result &= this.DeleteImagesAndVacuum(orphanedModuleImages);

            return result;
        }

        /// <summary>
        /// Used to collect only images that exist. When the target is a HashSet, adding the same
        /// image twice leaves one entry.
        /// </summary>
        private static void AddIfNotNull(ICollection<SmartImage> list, SmartImage image)
        {
            if (image != null)
            {
                list.Add(image);
            }
        }

        // Legt ein System-Image an oder aktualisiert das vorhandene Image desselben Typs und Besitzer-Moduls.
        internal int SaveSystemImage(string imageBase64, ImageType type, short ownerModuleNr)
        {
            // The key is type plus owner, not Id. An existing entry for that pair is overwritten
            // in place; otherwise a new one with that owner is built. Owner 0 writes the shared
            // image.
            SmartImage smartImage = this.FindSystemImage(type, ownerModuleNr);

            if (smartImage == null)
            {
                smartImage = new SmartImage
                {
                    Type = type,
                    OwnerModuleNr = ownerModuleNr,
                    GlobalProdId = 0
                };
            }

            smartImage.Image = imageBase64;
            smartImage.SetCloudTS(Convert.ToInt32(ObsaTra.Model.DBUtilities.ToUnixTimeUTC(DateTime.Now)));
            Alter(smartImage);

            return smartImage.Id;
        }

        //Warntext: Gesamtgröße der Images mit den Importänderungen überschreitet 9 MB
        internal string GetImageFileSizeWarning(short moduleNr, IEnumerable<SystemImageChange> changes)
        {
            // A HashSet ensures an existing image that several changes would replace or delete is
            // subtracted only once.
            HashSet<SmartImage> removedImages = new HashSet<SmartImage>();
            // Starts from the total over all images in the reservoir, measured in Base64
            // characters.
            long totalBytes = this.CalcSqliteImageFileSize();

            foreach (SystemImageChange change in changes)
            {
                // Each set adds the new image's size and marks the entry it would overwrite.
                // USE_DEFAULT adds nothing and marks the module image it would delete. A null
                // ImageBase64 counts as 0.
                switch (change.Kind)
                {
                    case SystemImageChangeKind.SET_SHARED:
                        AddIfNotNull(removedImages, GetSharedSystemImage(change.Type));
                        totalBytes += CalcSqliteImageFileSize(change.ImageBase64 ?? String.Empty);
                        break;
                    case SystemImageChangeKind.SET_MODULE:
                        AddIfNotNull(removedImages, GetModuleSystemImage(change.Type, moduleNr));
                        totalBytes += CalcSqliteImageFileSize(change.ImageBase64 ?? String.Empty);
                        break;
                    case SystemImageChangeKind.USE_DEFAULT:
                        AddIfNotNull(removedImages, GetModuleSystemImage(change.Type, moduleNr));
                        break;
                }
            }

            foreach (SmartImage removedImage in removedImages)
            {
                totalBytes -= CalcSqliteImageFileSize(removedImage.Image ?? String.Empty);
            }

            // The threshold is 9 × 1024 × 1024 = 9,437,184. Example: 9,000,000 stored, plus a
            // SET_SHARED replacing a 500,000-character background with 1,000,000 characters, gives
            // 9,500,000 (about 9.06 MB). The text then shows 9.1 MB against 9.0 MB.
            if (totalBytes < 9L * 1024 * 1024)
            {
                return null;
            }

            double warningMB = 9;
            double totalMB = (double)totalBytes / 1024 / 1024;
            // Placeholders {0} to {2} are filled by plain string replacement, not String.Format.
            return Ausgabetexte.FileSizeWarning.Replace("{0}", "der Images").Replace("{1}", $"{totalMB:0.0} MB").Replace("{2}", $"{warningMB:0.0} MB");
        }

        //Überschreitet ein eingeladenes System-Image die maximale Größe? (soft limit)
        internal string GetMaxImageSizeQuestion(string imageBase64, ImageType type)
        {
            int maxImageSizeKb = GetMaxImageSizeKb(type);

            // Returns null when the image fits the soft limit.
            if (!ExceedsMaxImageSize(imageBase64, maxImageSizeKb))
            {
                return null;
            }

            // Integer division truncates. Example: a 250,000-character screensaver logo exceeds
            // 204,800 and is shown as 244 KB against 200 KB.
            int imageSizeKb = CalcSqliteImageFileSize(imageBase64) / 1024;

            return Ausgabetexte.SystemImageTooLargeQuestion
                .Replace("{0}", imageSizeKb + " KB")
                .Replace("{1}", maxImageSizeKb + " KB");
        }

        //Überschreitet ein eingeladenes System-Image das Notfall-Limit (Faktor mal maximale Größe)?
        internal string GetImageSizeRejectedMessage(string imageBase64, ImageType type)
        {
            int maxImageSizeKb = GetMaxImageSizeKb(type);

            // An image between the soft limit and five times it gets only the question from
            // GetMaxImageSizeQuestion. Example: a 1,600,000-character header logo exceeds 300 × 5
            // × 1024 = 1,536,000 and is reported as 1562 KB.
            if (!ExceedsMaxImageSize(imageBase64, maxImageSizeKb * MAX_IMAGE_SIZE_OVERRUN_FACTOR))
            {
                return null;
            }

            int imageSizeKb = CalcSqliteImageFileSize(imageBase64) / 1024;

            return Ausgabetexte.SystemImageTooLargeRejected
                .Replace("{0}", imageSizeKb + " KB")
                .Replace("{1}", MAX_IMAGE_SIZE_OVERRUN_FACTOR.ToString())
                .Replace("{2}", maxImageSizeKb + " KB");
        }

        //Löscht alle modul-lokalen System-Images eines Moduls
        internal bool DeleteModuleImages(short moduleNr)
        {
            // Module 0 is the shared owner, so returning true here means this method never deletes
            // shared images.
            if (moduleNr == 0)
            {
                return true;
            }

            // Filtered with IsSystemImage, so images that are not system images stay regardless of
            // their owner.
            return DeleteImagesAndVacuum(GetReservoir().GetSmartProducts().Where(x => x.IsSystemImage() && x.OwnerModuleNr == moduleNr).ToList());
        }

        //Löscht modul-lokale System-Images verwaister Module (OwnerModuleNr ungleich 0 und
        //nicht in existingModuleNumbers)
        internal bool DeleteOrphanedModuleImages(List<short> existingModuleNumbers)
        {
            // Keeps shared images and those whose owner is listed. An empty list therefore deletes
            // every module-local system image.
            return DeleteImagesAndVacuum(GetReservoir().GetSmartProducts().Where(x => x.IsSystemImage() && !x.IsShared() && !existingModuleNumbers.Contains(x.OwnerModuleNr)).ToList());
        }

        //Kopiert die modul-lokalen System-Images eines Moduls als modul-lokale Images
        //eines anderen Moduls. Shared-Images (OwnerModuleNr = 0) bleiben unberührt.
        internal void CopyModuleImages(short fromModuleNr, short toModuleNr)
        {
            // ToList fixes the source set before InsertAsModuleImages starts deleting and
            // inserting in the same reservoir.
            InsertAsModuleImages(
                GetReservoir().GetSmartProducts()
                              .Where(x => x.IsSystemImage() && !x.IsShared() && x.OwnerModuleNr == fromModuleNr)
                              .ToList(),
                toModuleNr);
        }

        //Dupliziert Systembilder als modul-lokale (OwnerModuleNr = toModuleNr) Kopien mit neuer Id;
        //ein vorhandenes modul-lokales Bild desselben Typs wird ersetzt
        internal void InsertAsModuleImages(IEnumerable<SmartImage> sourceImages, short toModuleNr)
        {
            // Target 0 would make the copies shared images, so nothing is inserted.
            if (toModuleNr == 0)
            {
                return;
            }

            foreach (SmartImage sourceImage in sourceImages)
            {
                // Replacement is per type: the target module's existing image of that type is
                // deleted before the copy is inserted. No vacuum follows these deletions.
                SmartImage existingImage = FindSystemImage(sourceImage.Type, toModuleNr);
                if (existingImage != null)
                {
                    Delete(existingImage);
                }

                SmartImage newImage = SmartImage.Clone(sourceImage);
                // int.MinValue is the Id this class uses for an image not yet stored, so the clone
                // does not carry the source's Id into Insert.
                newImage.Id = int.MinValue;
                newImage.OwnerModuleNr = toModuleNr;
                Insert(newImage);
            }
        }

        private bool DeleteImagesAndVacuum(List<SmartImage> images)
        {
            // Empty input returns true and skips the vacuum. Otherwise &= attempts every delete,
            // and one vacuum follows.
            if (images.Count == 0)
            {
                return true;
            }

            bool result = true;
            foreach (SmartImage image in images)
            {
                result &= Delete(image);
            }

            DBUtilities.Vacuum(DataLoaderFactory.Instance.GetConnection(DbId.CONFIG_IMAGES, 0).SQLiteConnection);

            return result;
        }
        #endregion

        #region Helfer Methoden
        // Schreibt die Shared-System-Images der Hardwareplattform aus dem Ordner <TALTANOR-Programmordner>\Images
        // in die Datenbank, sofern dort noch keine vorhanden sind.
        internal void SetSystemImages(int hwPlattform) // Methode, um SystemImages in die Datenbank zu schreiben
        {
            // Saves go through the controller the data loader returns, not directly through this
            // instance.
            SmartImageCtl smartImageCtl = GetDataLoader().GetSmartImageCtl();

            // Image-Pfade definieren
            Dictionary<string, string> imagePaths = GetImagePaths();

            // Einlesen der Bilder files und Überprüfung der Image-Pfade
            if (!ValidateImageFiles(imagePaths))
            {
                // All six files of both platforms must exist, even though only three are used per
                // platform. If one is missing, nothing is written.
                LogWriter.Instance.Log(MessageType.WARNING, "Mindestens eins der SystemImages konnte unter " + Util.GetTaltanorPgmFolder() + " nicht gefunden werden.");
                return;
            }

            // Aktuelle Images in der Datenbank finden
            SmartImage currentBackgroundImage = this.FindSystemImage(ImageType.BACKGROUND_IMAGE, 0);
            SmartImage currentHeaderLogo = this.FindSystemImage(ImageType.HEADER_LOGO, 0);
            SmartImage currentScreenSaverLogo = this.FindSystemImage(ImageType.SCREENSAVER_LOGO, 0);
            SmartImage currentSelfserviceLogo = this.FindSystemImage(ImageType.SELF_SERVICE_LOGIN, 0);

            // Bilder in Base64-Strings konvertieren
            Dictionary<string, string> images = LoadAndConvertImages(imagePaths);

            // Vorhandene Bilder werden nie überschrieben.
            // Speicherung der Shared System-Images je nach Hardwareplattform.
            if (hwPlattform == 16)
            {
                // Platform 16 takes the SA16 files, and platforms other than 16 and 21 write
                // nothing. UpdateImage with resetImage false saves only types that have no shared
                // image yet.
                UpdateImage(smartImageCtl, currentBackgroundImage, false, images["Background16"], ImageType.BACKGROUND_IMAGE);
                UpdateImage(smartImageCtl, currentHeaderLogo, false, images["Header16"], ImageType.HEADER_LOGO);
                UpdateImage(smartImageCtl, currentScreenSaverLogo, false, images["ScreenSaver16"], ImageType.SCREENSAVER_LOGO);
                if (images.TryGetValue("SelfService16", out string selfService16))
                {
                    UpdateImage(smartImageCtl, currentSelfserviceLogo, false, selfService16, ImageType.SELF_SERVICE_LOGIN);
                }
            }
            else if (hwPlattform == 21)
            {
                UpdateImage(smartImageCtl, currentBackgroundImage, false, images["Background21"], ImageType.BACKGROUND_IMAGE);
                UpdateImage(smartImageCtl, currentHeaderLogo, false, images["Header21"], ImageType.HEADER_LOGO);
                UpdateImage(smartImageCtl, currentScreenSaverLogo, false, images["ScreenSaver21"], ImageType.SCREENSAVER_LOGO);
                if (images.TryGetValue("SelfService21", out string selfService21))
                {
                    UpdateImage(smartImageCtl, currentSelfserviceLogo, false, selfService21, ImageType.SELF_SERVICE_LOGIN);
                }
            }
        }

        /// <summary>
        /// Sums the Base64 lengths of every image in the reservoir, product and system images
        /// alike. A long is used for the sum.
        /// </summary>
        internal long CalcSqliteImageFileSize()
        {
            long imageSize = 0;
            foreach (SmartImage image in GetReservoir().GetSmartProducts())
            {
                imageSize += CalcSqliteImageFileSize(image.Image);
            }
            return imageSize;
        }

        //Nettodatei-Größe des SQLite-Sicherungsfiles: repräsentiert mit Base64 Länge.
        internal int CalcSqliteImageFileSize(string imageText)
        {
            // One Base64 character counts as one byte, so the result is about 4/3 of the decoded
            // size. A 150 KB PNG gives about 204,800 characters, right at the screensaver limit.
            return imageText.Length; //Not perfect but okay
        }

        //Eingeladene Datei > maxImageSizeKb KB? Schwellwert überschreitend gilt das Image als zu groß
        internal bool ExceedsMaxImageSize(string imageBase64, int maxImageSizeKb)
        {
            // The comparison is strictly greater: exactly maxImageSizeKb × 1024 characters still
            // fits. Null counts as empty and never exceeds.
            return CalcSqliteImageFileSize(imageBase64 ?? String.Empty) > maxImageSizeKb * 1024;
        }

        private Dictionary<string, string> GetImagePaths()
        {
            // Files lie under the Images subfolder of the program folder, with one subfolder per
            // platform (SA16, SA21).
            string baseDirectory = Path.Combine(Util.GetTaltanorPgmFolder(), "Images");
            return new Dictionary<string, string>
            {
                { "Background16", Path.Combine(baseDirectory, "SA16", "SA16_background.png") },
                { "ScreenSaver16", Path.Combine(baseDirectory, "SA16", "SA16_screensaver_logo.png") },
                { "Header16", Path.Combine(baseDirectory, "SA16", "SA16_header_logo.png") },
                { "Background21", Path.Combine(baseDirectory, "SA21", "SA21_background.png") },
                { "ScreenSaver21", Path.Combine(baseDirectory, "SA21", "SA21_screensaver_logo.png") },
                { "Header21", Path.Combine(baseDirectory, "SA21", "SA21_header_logo.png") },
            };
        }

        private bool ValidateImageFiles(Dictionary<string, string> imagePaths)
        {
            // All is used, so a single missing file fails the whole check.
            return imagePaths.Values.All(File.Exists);
        }

        private Dictionary<string, string> LoadAndConvertImages(Dictionary<string, string> imagePaths)
        {
            Dictionary<string, string> images = new();
            foreach (KeyValuePair<string, string> kvp in imagePaths)
            {
                // Reads and converts every listed path, for both platforms.
                images[kvp.Key] = Base64ImageText.FromPngFile(kvp.Value);
            }
            return images;
        }

        private void UpdateImage(SmartImageCtl smartImageCtl, SmartImage currentImage, bool resetImage, string targetImage, ImageType imageType)
        {
            // Writes only if no current image exists or resetImage is set.
            if ((currentImage == null) | resetImage)
            {
                // Passes int.MinValue when there is no current image. SaveImage creates a new
                // entry whenever its lookup returns null.
                int imageId = currentImage?.Id ?? int.MinValue;
                smartImageCtl.SaveImage(targetImage, imageId, imageType);
            }
        }
        #endregion
    }
}
