/*
 * Lets the user replace or clear their profile picture, either by taking a photo or by picking
 * one. The new picture is cropped square, shrunk, and handed to the shared
 * Pagemodel_User_Self_Edit instance. Each public command first runs a permission check and, on
 * success, runs a private command that does the work on the main thread. The capture and pick
 * flows copy the photo under a random name, crop it 1:1, copy the cropped file under a second
 * name, fit it into 1000 by 1000 and pass that name to Update_Viewmodel. Picture_Path_New carries
 * the name of the latest working copy between these steps, and Page_For_Picture, when set, is
 * dismissed after a change.
 */
using Xamarin.Forms;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using MideLor.debug;
using MideLor.helper;
using MideLor.pagemodel;

namespace MideLor.pagemodel
{
    /// <summary>
    /// Bindable state for the picture layer: Frame_Visible and Image_Button_Visible drive the view,
    /// and both raise their change through SetPropertyField.
    /// </summary>
    public class Pagemodel_User_Picture_Change : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every raised change is logged with its property name before the event goes out.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            CoreLog.debug("Pagemodel_User_Picture_Change OnPropertyChanged " + e.PropertyName);

            // Add event so Android Views are updated
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises PropertyChanged only when the default comparer sees a different value, so setting
        /// Frame_Visible to false twice in a row sends one event.
        /// </summary>
        protected void SetPropertyField<T>(string propertyName,ref T field, T newValue)
        {
            // Set new Value if changed
            if (!EqualityComparer<T>.Default.Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            // Leave actions for static
        }

        #endregion

        /// <summary>
        /// Initialized is an instance field that starts false, so the branch below runs on every
        /// construction and only writes a debug log.
        /// </summary>
        private bool Initialized;

        public Pagemodel_User_Picture_Change()
        {
            // Instance construkt
            if (!Initialized)
            {
                Initialized = true;

                CoreLog.debug("Pagemodel_User_Picture_Change init");
            }

            
        }


        #region Layer Handling

        /// <summary>
        /// When not null, this page gets SendBackgroundClick after a successful crop or a reset and
        /// is then cleared, so each page is clicked at most once from here.
        /// </summary>
        public LayerPage Page_For_Picture;

        #endregion

        #region Presentation

        /// <summary>
        /// Starts true; set to false while a photo is processed and back to true when the crop
        /// finishes, fails or is cancelled.
        /// </summary>
        private bool frame_Visible = true;
        public bool Frame_Visible
        {
            get { return frame_Visible; }
            set { SetPropertyField(nameof(Frame_Visible), ref frame_Visible, value); }
        }

        /// <summary>
        /// Set back to true after each successful change and after a reset.
        /// </summary>
        private bool image_Button_Visible = true;
        public bool Image_Button_Visible
        {
            get { return image_Button_Visible; }
            set { SetPropertyField(nameof(Image_Button_Visible), ref image_Button_Visible, value); }
        }

        #endregion

        #region Picture

        /// <summary>
        /// Name, not full path, of the newest working copy. It is deleted before the next copy is
        /// written, and set to empty after a successful change so the next run does not delete the
        /// file now handed to the edit page model.
        /// </summary>
        public string Picture_Path_New = "";

        // Take Image Picture
        public ICommand Picture_Make_Own_Image_Command
        {
            get
            {
                // A new Command is built on each read of the property; storage read and camera are
                // requested together in one check.
                return new Command(async () =>
                {
                    // Check Permission and start on success
                    await CorePermissionCheck.CheckAndRequest(new List<CorePermission>() { CorePermission.StorageRead, CorePermission.Camera }, Picture_Make_Own_Image_Start);
                });
            }
        }

        private ICommand Picture_Make_Own_Image_Start
        {
            get
            {
                return new Command(async () =>
                {
                    // The work is posted to the main thread and not awaited, so the command
                    // returns at once and the try/catch inside covers only the posted body.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // CapturePhotoAsync yields null when no photo comes back, for example
                            // when the user leaves the camera; that case shows the Error_Camera
                            // text and stops before any file is touched or the frame is hidden.
                            FileResult selectedImageFile = await MediaPicker.CapturePhotoAsync();
                            if (selectedImageFile == null)
                            {
                                CoreAlert.Dialog(Translator.Instance["Error"], Translator.Instance["Error_Camera"]);
                                return;
                            }

                            CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command " + selectedImageFile.FileName);

                            // Hide Frame and Buttons
                            Frame_Visible = false;
                            // Gives the hidden frame 300 ms before the file work continues.
                            await Task.Delay(300);

                            // New File names
                            string file_type = selectedImageFile.FileName.Substring(selectedImageFile.FileName.IndexOf(".") + 1);

                            // Remove old pictures
                            CorePictureHelper.Delete(Picture_Path_New).Wait();
                            
                            // Save picked picture
                            Picture_Path_New = "Picture_New_" + CoreMaster.SyncHash() + "_" + CoreMaster.SyncHash() + "." + file_type;
                            // The new name joins two SyncHash values and the extension taken after
                            // the first dot of the picked name: photo.jpg gives jpg, a.b.jpg gives
                            // b.jpg, and a name with no dot gives the whole name because IndexOf
                            // returns -1. Any file already under that name is removed with a
                            // blocking Wait before the picked file is saved there.
                            CorePictureHelper.Delete(Picture_Path_New).Wait();
                            // SavePicked returns the full path of the saved copy, which is what
                            // the cropper needs; Picture_Path_New keeps only the name.
                            string Image_Full_Path = await CorePictureHelper.SavePicked(selectedImageFile, Picture_Path_New);

                            await Task.Delay(300);
                            
                            // A rectangle with aspect ratio 1 by 1 makes the cropped result
                            // square.
                            CropSettings cropimagesettings = new CropSettings();
                            cropimagesettings.CropShape = CropSettings.CropShapeType.Rectangle;
                            cropimagesettings.AspectRatioX = 1;
                            cropimagesettings.AspectRatioY = 1;

                            // The continuation runs whatever the outcome and is bound to the
                            // main thread. Crop faults are only logged here, so the catch below
                            // never sees them. After a fault or a cancel, Picture_Path_New still
                            // names the uncropped copy.
                            await PictureService.Current.Crop(cropimagesettings, Image_Full_Path).ContinueWith(t =>
                            {
                                if (t.IsFaulted)
                                {
                                    Frame_Visible = true;
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command IsFaulted");

                                    var taskEx = t.Exception;
                                }
                                else if (t.IsCanceled)
                                {
                                    Frame_Visible = true;
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command IsCanceled");
                                }
                                else if (t.IsCompletedSuccessfully)
                                {
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command IsCompletedSuccessfully");

                                    // t.Result is the full path of the cropped file. Its name is
                                    // the text after the last directory separator, and its ending
                                    // is the text after the first dot of that name; for example,
                                    // /x/crop.1.png gives crop.1.png and 1.png.
                                    string new_file = t.Result;
                                    string new_file_name = new_file.Substring(new_file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                    string new_file_end = new_file_name.Substring(new_file_name.IndexOf(".") + 1);
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command new_file_name " + new_file_name + " new_file_end " + new_file_end);

                                    // Remove old small Picture
                                    _ = CorePictureHelper.Delete(Picture_Path_New);

                                    // Save as File
                                    Picture_Path_New = "Picture_New_" + CoreRun.Get<int>("Mobile_Device_ID").ToString() + "_" + CoreMaster.SyncHash() + "." + new_file_end;

                                    // Remove All
                                    _ = CorePictureHelper.Delete(Picture_Path_New);
                                    // The uncropped copy was deleted just above without awaiting.
                                    // Picture_Path_New now names a fresh file built from
                                    // Mobile_Device_ID and a SyncHash. The cropped file is copied
                                    // into it through a read-only stream, then read back, fitted
                                    // by Best_Fit into 1000 by 1000 and written over the same
                                    // name.
                                    byte[] Picture;
                                    using (FileStream fs = new FileStream(new_file, FileMode.Open, FileAccess.Read))
                                    {
                                        CorePictureHelper.SaveStream(Picture_Path_New, fs);
                                    }

                                    // Save resized Version
                                    using (Stream Picture_Stream = CorePictureHelper.ToStream(Picture_Path_New))
                                    {
                                        Picture = PictureService.Current.Best_Fit(CorePictureHelper.ToByte(Picture_Stream), 1000, 1000);
                                    }
                                    CorePictureHelper.SaveByte(Picture_Path_New, Picture);


                                    // Passes the final name with remove set to false, plus an
                                    // ImageSource read from that file, so a later save on the edit
                                    // page uses this picture.
                                    Update_Viewmodel(Picture_Path_New, CorePictureHelper.ToImageSource(Picture_Path_New), false);

                                    if (Page_For_Picture != null)
                                    {
                                        Page_For_Picture.SendBackgroundClick();
                                        Page_For_Picture = null;
                                    }

                                    // Dispose old picture or reset
                                    Picture_Path_New = "";
                                    Image_Button_Visible = true;

                                    // Show Frame again
                                    Frame_Visible = true;
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext());

                            CoreLog.debug("Pagemodel_User_Picture_Change Picture_Make_Own_Image_Command end");
                        }
                        catch (Exception ex)
                        {
                            CoreExceptionHandler.SentryException(ex, true);
                        }
                    });
                });
            }
        }

        // Select Image Picture
        public ICommand Picture_Select_Own_Image_Command
        {
            get
            {
                // Only storage read is requested here, unlike the camera command.
                return new Command(async () =>
                {
                    // Check Permission and start on success
                    await CorePermissionCheck.CheckAndRequest(CorePermission.StorageRead, Picture_Select_Own_Image_Start);
                });
            }
        }

        private ICommand Picture_Select_Own_Image_Start
        {
            get
            {
                return new Command(async () =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // PickPhotoAsync yields null when nothing is chosen, which shows the
                            // same Error_Camera text. After this, the steps match the camera flow:
                            // hide, copy under a random name, crop square, copy again, fit into
                            // 1000 by 1000 and hand over.
                            FileResult selectedImageFile = await MediaPicker.PickPhotoAsync();
                            if (selectedImageFile == null)
                            {
                                CoreAlert.Dialog(Translator.Instance["Error"], Translator.Instance["Error_Camera"]);
                                return;
                            }

                            CoreLog.debug("Pagemodel_User_Picture_Change Picture_Select_Own_Image_Command " + selectedImageFile.FileName);

                            // Hide Frame and Buttons
                            Frame_Visible = false;
                            await Task.Delay(300);

                            // New File names
                            string file_type = selectedImageFile.FileName.Substring(selectedImageFile.FileName.IndexOf(".") + 1);

                            // Remove old pictures
                            CorePictureHelper.Delete(Picture_Path_New).Wait();
                            
                            // Save picked picture
                            Picture_Path_New = "Picture_New_" + CoreMaster.SyncHash() + "_" + CoreMaster.SyncHash() + "." + file_type;
                            CorePictureHelper.Delete(Picture_Path_New).Wait();
                            string Image_Full_Path = await CorePictureHelper.SavePicked(selectedImageFile, Picture_Path_New);

                            await Task.Delay(300);

                            CropSettings cropimagesettings = new CropSettings();
                            cropimagesettings.CropShape = CropSettings.CropShapeType.Rectangle;
                            cropimagesettings.AspectRatioX = 1;
                            cropimagesettings.AspectRatioY = 1;

                            // As in the camera flow, crop faults are logged and not rethrown, and
                            // the continuation runs on the main thread.
                            await PictureService.Current.Crop(cropimagesettings, Image_Full_Path).ContinueWith(t =>
                            {
                                if (t.IsFaulted)
                                {
                                    Frame_Visible = true;
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Select_Own_Image_Command IsFaulted");

                                    var taskEx = t.Exception;
                                }
                                else if (t.IsCanceled)
                                {
                                    Frame_Visible = true;
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Select_Own_Image_Command IsCanceled");
                                }
                                else if (t.IsCompletedSuccessfully)
                                {
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Select_Own_Image_Command IsCompletedSuccessfully");

                                    // Same name handling as the camera flow: the ending is the
                                    // text after the first dot of the cropped file's name.
                                    string new_file = t.Result;
                                    string new_file_name = new_file.Substring(new_file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                    string new_file_end = new_file_name.Substring(new_file_name.IndexOf(".") + 1);
                                    CoreLog.debug("Pagemodel_User_Picture_Change Picture_Select_Own_Image_Command new_file_name " + new_file_name + " new_file_end " + new_file_end);

                                    // Remove old small Picture
                                    _ = CorePictureHelper.Delete(Picture_Path_New);

                                    // Save as File
                                    Picture_Path_New = "Picture_New_" + CoreRun.Get<int>("Mobile_Device_ID").ToString() + "_" + CoreMaster.SyncHash() + "." + new_file_end;

                                    // Remove All
                                    _ = CorePictureHelper.Delete(Picture_Path_New);
                                    byte[] Picture;
                                    using (FileStream fs = new FileStream(new_file, FileMode.Open, FileAccess.Read))
                                    {
                                        CorePictureHelper.SaveStream(Picture_Path_New, fs);
                                    }

                                    // Save resized Version
                                    using (Stream Picture_Stream = CorePictureHelper.ToStream(Picture_Path_New))
                                    {
                                        Picture = PictureService.Current.Best_Fit(CorePictureHelper.ToByte(Picture_Stream), 1000, 1000);
                                    }
                                    CorePictureHelper.SaveByte(Picture_Path_New, Picture);


                                    // Hands over the resized file by name; Picture_Path_New is
                                    // cleared below for the same reason as in the camera flow.
                                    Update_Viewmodel(Picture_Path_New, CorePictureHelper.ToImageSource(Picture_Path_New), false);

                                    if (Page_For_Picture != null)
                                    {
                                        Page_For_Picture.SendBackgroundClick();
                                        Page_For_Picture = null;
                                    }

                                    // Dispose old picture or reset
                                    Picture_Path_New = "";
                                    Image_Button_Visible = true;

                                    // Show Frame again
                                    Frame_Visible = true;
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        catch (Exception ex)
                        {
                            CoreExceptionHandler.SentryException(ex, true);
                        }
                    });
                });
            }
        }

        // Reset Image Picture
        public ICommand Picture_Reset_Image_Command
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Reset passes an empty name, no image and remove set to true, so the edit
                        // page model shows the default picture and its helper is marked for
                        // removal; this command deletes no file itself.
                        Update_Viewmodel("", null, true);
                        if (Page_For_Picture != null)
                        {
                            Page_For_Picture.SendBackgroundClick();
                            Page_For_Picture = null;
                        }
                        Image_Button_Visible = true;
                    }
                    catch (Exception ex)
                    {
                        CoreExceptionHandler.SentryException(ex, true);
                    }
                });
            }
        }

        /// <summary>
        /// Writes into the shared Pagemodel_User_Self_Edit instance held by Pagemodel_CoreHolder.
        /// Picture_New and Picture_Remove on its helper are set at once, while User_Picture is set
        /// later on the main thread: to the given source, or to Default_User_By_Sex_ImageSource
        /// with an empty argument when the source is null. Any exception here, including a
        /// NullReferenceException when the holder has no instance, goes to SentryException and does
        /// not reach the caller.
        /// </summary>
        private void Update_Viewmodel(string Picture_Local, ImageSource Picture_ImageSource, bool Picture_Remove)
        {
            CoreLog.debug("Pagemodel_User_Picture_Change Update_Viewmodel " + Picture_Local);

            try
            {
                // Change User
                CoreLog.debug("Pagemodel_User_Picture_Change Update_Viewmodel change User");
                Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.User_Picture_CorePictureHelper.Picture_New = Picture_Local;
                Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.User_Picture_CorePictureHelper.Picture_Remove = Picture_Remove;
                if (Picture_ImageSource != null)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.User_Picture = Picture_ImageSource;
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Pagemodel_CoreHolder.Pagemodel_User_Self_Edit_Instance.User_Picture = CorePictureHelper.Default_User_By_Sex_ImageSource("");
                    });
                }
            }
            catch (Exception ex)
            {
                CoreExceptionHandler.SentryException(ex, true);
            }
        }


        #endregion
    }
}
