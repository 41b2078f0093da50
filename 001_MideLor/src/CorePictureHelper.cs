/*
 * Manages picture files in a "pictures" folder in PCLStorage local storage and keeps picture_list
 * rows, keyed by area and ID, in step with those files. An instance tracks one edit: the
 * constructor records the current picture, and the Picture_New setter and Picture_Remove record
 * the pending change. Save_Image_And_Return_Name applies the edit by copying a "Picture_New_" file
 * to its final name, deleting replaced files, and inserting or updating the row, then clears the
 * pending state. Delete marks a row "Delete" before removing its file, while Delete_Just_File
 * touches only the file. Static helpers turn stored files into streams, bytes, Base64 or an
 * ImageSource, blocking on PCLStorage tasks with .Result.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using PCLStorage;
using MideLor.debug;
using MideLor.db;
using static MideLor.helper.ImageResourceExtension;
using Xamarin.Essentials;
using System.Reflection;
using MideLor.helper;

namespace MideLor
{
    /// <summary>
    /// File names passed to the static helpers are bare names inside the pictures folder. Names
    /// that are blank or start with "Default_" count as defaults and are never looked up in
    /// storage.
    /// </summary>
    public class CorePictureHelper
    {
        /// <summary>
        /// Cache for the pictures folder, shared by every instance and static method. It is filled
        /// on first use of the Picture_Storage_Folder property.
        /// </summary>
        private static IFolder picture_Storage_Folder;
        public static IFolder Picture_Storage_Folder
        {
            get
            {
                // Only the first access creates or opens the folder, blocking until done; later
                // accesses return the cached value.
                if (picture_Storage_Folder == null)
                {
                    picture_Storage_Folder = CorePictureHelper.Get_Writeable_Path();
                }
                return picture_Storage_Folder;
            }
        }
        /// <summary>
        /// Replacing the pending picture with a different value deletes the previous pending file
        /// and marks its row. For example, setting "Picture_New_a.jpg" and then "Picture_New_b.jpg"
        /// deletes a.jpg. Setting the same value again changes nothing.
        /// </summary>
        public string Picture_New
        {
            get
            {
                return picture_New;
            }
            set
            {
                if (value != picture_New)
                {
                    // The returned Task is not awaited, so the deletion may still be running when
                    // the field changes. A blank old value makes Delete return without any work.
                    CorePictureHelper.Delete(picture_New);
                    picture_New = value;
                }
            }
        }

        /// <summary>
        /// A public field that bypasses the setter's deletion; Save_Image_And_Return_Name writes it
        /// directly for that reason.
        /// </summary>
        public string picture_New = "";
        /// <summary>
        /// Name of the picture currently saved for this edit. It becomes the returned name after
        /// each save, so a second save starts from the first one's result.
        /// </summary>
        string Picture_Old = "";
        /// <summary>
        /// When true, the next save drops the old picture. Unless a new picture is also set, the
        /// save then returns "".
        /// </summary>
        public bool Picture_Remove = false;

        /// <summary>
        /// A blank argument leaves Picture_Old as "", which Delete_Allowed rejects, so no existing
        /// file is touched.
        /// </summary>
        public CorePictureHelper(string Picture_In = "")
        {
            if (!string.IsNullOrWhiteSpace(Picture_In))
            {
                Picture_Old = Picture_In;
            }
        }

        /// <summary>
        /// Example with Picture_Old "" and Picture_New "Picture_New_12.jpg", where Replace_With is
        /// "User_": the result is "User_12.jpg". Any file with that name is deleted, the new file
        /// is copied to it, an Active row for the area and ID is inserted or updated with that
        /// path, and Picture_New_12.jpg is deleted. Replace swaps every occurrence of the prefix,
        /// not only a leading one.
        /// </summary>
        public string Save_Image_And_Return_Name(string Picture_Area_In, int Picture_Area_ID_In, string Picture_Area_Get_Resync_In, string Replace_With)
        {
            CoreLog.debug("CorePictureHelper Save_Image_And_Return_Name Picture_Old " + Picture_Old + " Picture_New " + Picture_New + " Picture_Remove" + Picture_Remove.ToString());

            string Return_Image = "";
            bool Picture_New_Delete = false;

            if (Picture_Remove == true)
            {
                // Wenn nur Picture_Remove, wird Picture_Old gelöscht
                if (Delete_Allowed(Picture_Old))
                {
                    // Task.Run(...).Wait() blocks until the asynchronous Delete has finished, so
                    // the old file is gone before the new one is written.
                    Task.Run(() => CorePictureHelper.Delete(Picture_Old)).Wait();
                }
            }
            else
            {
                // Without a removal the old name is kept as the result, unless a new picture below
                // replaces it.
                Return_Image = Picture_Old;
            }

            if (!string.IsNullOrWhiteSpace(Picture_New))
            {
                // Decided before any file changes: blank or default names are never deleted.
                bool Picture_Old_Delete = Delete_Allowed(Picture_Old);
                Picture_New_Delete = Delete_Allowed(Picture_New);

                // Delete also sets the old picture's row to "Delete". When that row belongs to the
                // same area and ID, the Active query below finds nothing and a fresh row is
                // inserted instead of updating the old one.
                if (Picture_Old_Delete)
                {
                    Task.Run(() => CorePictureHelper.Delete(Picture_Old)).Wait();
                }
                // A default picture is returned as it is, with no copy and no table row.
                // Picture_New_Delete is already false for it, because Delete_Allowed rejects
                // defaults.
                if (Is_Default(Picture_New))
                {
                    // Wenn Default, return das Default Bild.
                    Return_Image = Picture_New;
                }
                else
                {
                    string Default_prefix = "Picture_New_";

                    string Image_Short_New = Picture_New;
                    Return_Image = Picture_New.Replace(Default_prefix, Replace_With);
                    // If the prefix was missing, the source is already at the target name and is
                    // kept as it is.
                    if (Return_Image != Image_Short_New)
                    {
                        // Clears any earlier file at the target name, and marks its row, before
                        // SaveStream writes the copy under that name.
                        Task.Run(() => CorePictureHelper.Delete(Return_Image)).Wait();
                        CorePictureHelper.SaveStream(Return_Image, CorePictureHelper.ToStream(Image_Short_New));
                    }
                    else
                    {
                        // Prevents the deletion at the end from removing the file that was just
                        // kept as the final picture.
                        Picture_New_Delete = false;
                    }

                    // Looks up the Active row for this area and ID, so a row marked "Delete" by
                    // the steps above is not reused.
                    List<table_picture_list> Picture_List = CoreDB.Query<table_picture_list>("select * from picture_list where Picture_Area=? and Picture_Area_ID=? and Picture_Status_For_Server=?",
                        Picture_Area_In, Picture_Area_ID_In, "Active");

                    if (Picture_List.Count == 0)
                    {
                        // Like every other row write in this class, the insert stores
                        // DateTime.MinValue as Picture_Last_Server_Sync_DateTime.
                        CoreDB.Insert(new table_picture_list
                        {
                            Picture_Hash_For_Server = CoreMaster.SyncHash(),
                            Picture_Area = Picture_Area_In,
                            Picture_Area_ID = Picture_Area_ID_In,
                            Picture_Area_Get_Resync = Picture_Area_Get_Resync_In,
                            Picture_Path_Local = Return_Image,
                            Picture_Insert_DateTime = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC),
                            Picture_Last_Update_DateTime = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC),
                            Picture_Last_Server_Sync_DateTime = System.DateTime.MinValue,
                            Picture_Status_For_Server = "Active"
                        });


                        CoreLog.debug("CorePictureHelper Save_Image_And_Return_Name Return_Image " + Return_Image + " inserted done");
                    }
                    else
                    {
                        // Only the first matching row is updated when several Active rows exist
                        // for the area and ID.
                        Picture_List[0].Picture_Area_Get_Resync = Picture_Area_Get_Resync_In;
                        Picture_List[0].Picture_Path_Local = Return_Image;
                        Picture_List[0].Picture_Last_Update_DateTime = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC);
                        Picture_List[0].Picture_Last_Server_Sync_DateTime = System.DateTime.MinValue;
                        CoreDB.Update(Picture_List[0]);

                        CoreLog.debug("CorePictureHelper Save_Image_And_Return_Name Return_Image " + Return_Image + " update done");
                    }
                }
            }

            // Removes the source file once it has been copied. Unlike the deletions above, this
            // call is not waited on.
            if (Picture_New_Delete)
            {
                CorePictureHelper.Delete(Picture_New);
            }

            Picture_Old = Return_Image;
            // The field is cleared directly so the setter does not delete the previous
            // Picture_New again; that file was already handled above.
            picture_New = "";
            Picture_Remove = false;

            CoreLog.debug("CorePictureHelper Save_Image_And_Return_Name Return_Image" + Return_Image);

            return Return_Image;
        }

        /// <summary>
        /// Example: "Default_x.jpg" or "" gives false, and "User_3.jpg" gives true.
        /// </summary>
        bool Delete_Allowed(string Image_To_Delete)
        {
            if (string.IsNullOrWhiteSpace(Image_To_Delete))
            {
                return false;
            }
            if (CorePictureHelper.Is_Default(Image_To_Delete))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks the first row with this path as "Delete" and then removes the file. It returns
        /// true only when the file existed and was removed, so a row can be marked even when the
        /// method returns false.
        /// </summary>
        public static async Task<bool> Delete(string Image_To_Delete)
        {
            CoreLog.debug("CorePictureHelper Delete " + Image_To_Delete);
            if (!string.IsNullOrWhiteSpace(Image_To_Delete))
            {
                List<table_picture_list> Picture_List = CoreDB.Query<table_picture_list>("select * from picture_list where Picture_Path_Local=?", Image_To_Delete);
                if (Picture_List.Count > 0)
                {
                    Picture_List[0].Picture_Last_Update_DateTime = CoreClock.DateTimeNow(CoreClockFormat.Clock_Format_UTC);
                    Picture_List[0].Picture_Status_For_Server = "Delete";
                    Picture_List[0].Picture_Last_Server_Sync_DateTime = System.DateTime.MinValue;
                    CoreDB.Update(Picture_List[0]);
                }

                if (CorePictureHelper.Picture_Exist(Image_To_Delete))
                {
                    IFile file = await CorePictureHelper.Picture_Storage_Folder.GetFileAsync(Image_To_Delete);
                    await file.DeleteAsync();
                    CoreLog.debug("CorePictureHelper Delete Image_To_Delete " + Image_To_Delete);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes only the file and leaves every picture_list row unchanged.
        /// </summary>
        public static async Task<bool> Delete_Just_File(string Image_To_Delete)
        {
            CoreLog.debug("CorePictureHelper Delete_Just_File " + Image_To_Delete);
            if (!string.IsNullOrWhiteSpace(Image_To_Delete))
            {
                if (CorePictureHelper.Picture_Exist(Image_To_Delete))
                {
                    IFile file = await CorePictureHelper.Picture_Storage_Folder.GetFileAsync(Image_To_Delete);
                    await file.DeleteAsync();
                    CoreLog.debug("CorePictureHelper Delete_Just_File Image_To_Delete " + Image_To_Delete);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the file of every Active row whose file exists, blocking on each deletion, but
        /// leaves all rows as they are. Blank and default paths are skipped by Picture_Exist.
        /// </summary>
        internal static void Delete_All_Force()
        {
            List<table_picture_list> Delete_List = CoreDB.Query<table_picture_list>("select * from picture_list where Picture_Status_For_Server=?", "Active");

            if (Delete_List.Count > 0)
            {
                foreach (table_picture_list Picture_One in Delete_List)
                {
                    // Repeats the query's status filter, then skips rows whose file is missing, so
                    // GetFileAsync is only called for existing files.
                    if (Picture_One.Picture_Status_For_Server == "Active" && CorePictureHelper.Picture_Exist(Picture_One.Picture_Path_Local))
                    {
                        (CorePictureHelper.Picture_Storage_Folder.GetFileAsync(Picture_One.Picture_Path_Local)).Result.DeleteAsync().Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Blank or default names return false without touching storage. Otherwise the call blocks
        /// on CheckExistsAsync, and only FileExists counts, so a folder with that name gives false.
        /// </summary>
        public static bool Picture_Exist(string Picture_File)
        {
            if (!string.IsNullOrWhiteSpace(Picture_File) && !CorePictureHelper.Is_Default(Picture_File))
            {
                if (CorePictureHelper.Picture_Storage_Folder.CheckExistsAsync(Picture_File).Result == ExistenceCheckResult.FileExists)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Blank input counts as a default. The prefix test is case-sensitive, so "default_a.jpg"
        /// is not a default.
        /// </summary>
        public static bool Is_Default(string Image_To_Check)
        {
            if (string.IsNullOrWhiteSpace(Image_To_Check))
            {
                return true;
            }
            if (Image_To_Check.StartsWith("Default_"))
            {
                return true;
            }
            return false;
        }

        public static ImageSource Default_ImageSource()
        {
            // Reads the image embedded in the assembly that contains ImageResourceExtension.
            return ImageSource.FromResource("MideLor.images.Default_No_Image.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }
        /// <summary>
        /// "m" gives "MideLor.images.Default_User_Pic_M.jpg". Any other value, including "M" and
        /// null, gives the generic Default_User_Pic.jpg.
        /// </summary>
        public static ImageSource Default_User_By_Sex_ImageSource(string Sex_In)
        {
            if (Sex_In == "m" || Sex_In == "w")
            {
                return ImageSource.FromResource("MideLor.images.Default_User_Pic_" + Sex_In.ToUpper() + ".jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
            else
            {
                return ImageSource.FromResource("MideLor.images.Default_User_Pic.jpg", typeof(ImageResourceExtension).GetTypeInfo().Assembly);
            }
        }

        private static IFolder Get_Writeable_Path()
        {
            // OpenIfExists reuses the folder on later calls; .Result blocks the calling thread
            // until PCLStorage finishes.
            IFolder folder = PCLStorage.FileSystem.Current.LocalStorage.CreateFolderAsync("pictures", CreationCollisionOption.OpenIfExists).Result;

            return folder;
        }

        /// <summary>
        /// A MemoryStream is copied whole with ToArray, whatever its position. Other streams must
        /// report Length. They are read from the start, and a seekable stream is put back at its
        /// earlier position afterwards.
        /// </summary>
        public static byte[] ToByte(Stream s)
        {
            if (s == null) throw new ArgumentNullException("s");
            if (!s.CanRead) throw new ArgumentException("Stream cannot be read");
            MemoryStream ms = s as MemoryStream;
            if (ms != null) return ms.ToArray(); // No need to reallocate ms
            long pos = s.CanSeek ? s.Position : 0;
            if (pos != 0) s.Seek(0, SeekOrigin.Begin);
            byte[] b = new byte[s.Length];
            s.Read(b, 0, b.Length);
            if (s.CanSeek) s.Seek(pos, SeekOrigin.Begin);
            return b;
        }

        /// <summary>
        /// A name starting with "/" is rejected. That exception, like any failure to open the file,
        /// is caught and reported here, and null is returned. The caller owns and must dispose the
        /// returned stream.
        /// </summary>
        public static Stream ToStream(string Picture_File)
        {
            try
            {
                if (Picture_File.StartsWith("/"))
                {
                    throw new Exception(("remove folder path"));
                }

                return (CorePictureHelper.Picture_Storage_Folder.GetFileAsync(Picture_File)).Result.OpenAsync(PCLStorage.FileAccess.Read).Result;
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }

            return null;
        }

        public static string ToBase64(string Picture_File)
        {
            try
            {
                if (Picture_File.StartsWith("/"))
                {
                    throw new Exception(("remove folder path"));
                }

                // A null stream from ToStream makes ToByte throw ArgumentNullException, which the
                // catch below turns into a null result.
                return Convert.ToBase64String(CorePictureHelper.ToByte(CorePictureHelper.ToStream(Picture_File)));
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }

            return null;
        }

        /// <summary>
        /// A file missing from storage yields the default image at once. If an Active row still
        /// names it, a background task asks CoreUserSync to fetch that row's picture. When the file
        /// does exist, FromStream gets a factory, so each load of the image opens a fresh stream.
        /// </summary>
        public static ImageSource ToImageSource(string Picture_File)
        {
            try
            {
                if (Picture_File.StartsWith("/"))
                {
                    throw new Exception(("remove folder path"));
                }

                if (!Picture_Exist(Picture_File))
                {
                    List<table_picture_list> Picture_List = CoreDB.Query<table_picture_list>("select * from picture_list where Picture_Path_Local=? and Picture_Status_For_Server='Active'", Picture_File);
                    if (Picture_List.Count > 0)
                    {
                        _ = Task.Run(async () =>
                          {
                              CoreUserSync.Get_Pictures_From_API(new List<table_picture_list>() { Picture_List[0] });
                          });
                    }

                    // Default names also reach this branch, because Picture_Exist returns false
                    // for them.
                    return Default_ImageSource();
                }

                return ImageSource.FromStream(() => CorePictureHelper.ToStream(Picture_File));
            }
            catch (Exception e)
            {
                CoreExceptionHandler.SentryMideLorException(e);
            }

            return null;
        }

        /// <summary>
        /// ReplaceExisting overwrites any file with the same name. A leading "/" throws to the
        /// caller here, rather than being caught as in ToStream.
        /// </summary>
        public static void SaveByte(string Picture_File, byte[] Picture_Content)
        {
            if (Picture_File.StartsWith("/"))
            {
                throw new Exception(("remove folder path"));
            }

            var fileStream = CorePictureHelper.Picture_Storage_Folder.CreateFileAsync(Picture_File, CreationCollisionOption.ReplaceExisting).Result;
            using (Stream outputStream = fileStream.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result)
            {
                outputStream.Write(Picture_Content, 0, Picture_Content.Length);
            }
        }

        /// <summary>
        /// Copies from the input stream's current position to its end. The caller keeps ownership
        /// of the input stream.
        /// </summary>
        public static void SaveStream(string Picture_File, Stream Picture_Content)
        {
            if (Picture_File.StartsWith("/"))
            {
                throw new Exception(("remove folder path"));
            }

            var fileStream = CorePictureHelper.Picture_Storage_Folder.CreateFileAsync(Picture_File, CreationCollisionOption.ReplaceExisting).Result;
            using (Stream outputStream = fileStream.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).Result)
            {
                Picture_Content.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Copies the picked file into the pictures folder under the new bare name and returns the
        /// folder's full path joined with that name. The other helpers must be given the bare name,
        /// because they reject names starting with "/".
        /// </summary>
        public static async Task<string> SavePicked(FileResult Picture_File, string Picture_File_New)
        {
            using (Stream stream = await Picture_File.OpenReadAsync())
            {
                CorePictureHelper.SaveStream(Picture_File_New, stream);
            }

            return Path.Combine(CorePictureHelper.Get_Writeable_Path().Path, Picture_File_New);
        }

        /// <summary>
        /// The "where 1" condition selects every row; each row is written to the debug log as JSON.
        /// </summary>
        public static void Read_All_Pictures()
        {
            List<table_picture_list> Get_All_OLD = CoreDB.Query<table_picture_list>("select * from picture_list where 1");
            if (Get_All_OLD.Count > 0)
            {
                foreach (table_picture_list x in Get_All_OLD)
                {
                    CoreLog.debugJSON("CorePictureHelper Read_All_Pictures", x);
                }
            }
        }
    }
}
