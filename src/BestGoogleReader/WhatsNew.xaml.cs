/*
 * Builds a paged grid of tiles, one for each stored tag or subscription directory of the user. It
 * fetches newer items for each tile from the reader service and saves them to isolated storage.
 * Each tile shows a picture taken from the first stored item of its directory. The constructor
 * queues GetTags on the thread pool, and GetTags passes the directory list to CreateTagList.
 * CreateTagList creates the tiles on the UI thread, six to a WrapPanel page, then starts one
 * GetAndSaveReaderItems thread per tag. Each finished fetch stores a "<tag>unixstamp" setting that
 * the next fetch for that tag sends as its "ot" parameter.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MetroInMotionUtils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Bridezo.Google;
using Bridezo.Google.Reader;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
namespace BestGoogleReader
{
	public partial class WhatsNew : UserControl
	{
		/// <summary>
		/// Set by ChangePic, OldTile and GetNewTile; GetAndSaveReaderItems and GetNewTile test it
		/// for null when choosing between a stamped fetch and a plain one.
		/// </summary>
		private List<ReaderItem> readeritems;
		/// <summary>
		/// Each name is either a plain tag or "feedurl[title" for a subscription, the form written
		/// by GetNewTags.
		/// </summary>
		private List<string> directories;
		private ReaderService readerService;
		/// <summary>
		/// Holds the last "&lt;tag&gt;unixstamp" value read in CreateTagList; GetNewTile sends it
		/// only when it is greater than 1.
		/// </summary>
		private long unixstamp;
		/// <summary>
		/// One image per tile, whose Tag holds the full directory name, so ChangePic and
		/// GetAndSaveReaderItems can find a tile by its tag.
		/// </summary>
		private List<Image> imagelists;
		/// <summary>
		/// The page currently being filled; CreateTagItem replaces it once it holds six tiles.
		/// </summary>
		private WrapPanel wrapPanelTemp;
		/// <summary>
		/// Index into wrapPanelLists of the page shown in wrapgrid; OnFlick keeps it between 0 and
		/// Count - 1.
		/// </summary>
		private int wrapPanelIndex;
		/// <summary>
		/// Pages in creation order, for example 14 tags give pages of 6, 6 and 2 tiles.
		/// </summary>
		private List<WrapPanel> wrapPanelLists = new List<WrapPanel>(1);
		private ItemFlyInAndOutAnimations _flyOutAnimation = new ItemFlyInAndOutAnimations();
		/// <summary>
		/// Keys read here are "UserName", "Color", "OldGoogleRecommendation" and
		/// "&lt;tag&gt;unixstamp" for each tag.
		/// </summary>
		private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
		public WhatsNew()
		{
			this.InitializeComponent();
			// Runs off the UI thread because GetTags may reach the network through GetNewTags;
			// every UI change it causes goes through UIHelper.UIInvoke.
			ThreadPool.QueueUserWorkItem(delegate(object t)
			{
				this.GetTags();
			});
		}
		private void GetTags()
		{
			this.directories = FileHelper.GetDirectories((string)this.settings["UserName"]);
			string text = "";
			// With no stored directories, the tags are fetched and written first, and the
			// recommendation directory is added afterwards.
			if (this.directories == null || this.directories.Count <= 0)
			{
				this.GetNewTags();
				this.directories = FileHelper.GetDirectories((string)this.settings["UserName"]);
				FileHelper.WriteDirectory(AppResource.GoogleRecommendation);
			}
			else
			{
				// Joining all names into one string lets a single Contains tell whether the
				// recommendation directory exists; it is a substring test, not an exact match.
				foreach (string directory in this.directories)
				{
					text += directory;
				}
				if (!text.Contains(AppResource.GoogleRecommendation))
				{
					FileHelper.WriteDirectory(AppResource.GoogleRecommendation);
				}
			}
			// Reread so the list includes the recommendation directory written above.
			this.directories = FileHelper.GetDirectories((string)this.settings["UserName"]);
			// The first directory containing the old recommendation name is removed only from this
			// in-memory list, so it gets no tile.
			if (this.settings.Contains("OldGoogleRecommendation") && text.Contains((string)this.settings["OldGoogleRecommendation"]))
			{
				string item = "";
				foreach (string directory in this.directories)
				{
					if (directory.Contains((string)this.settings["OldGoogleRecommendation"]))
					{
						item = directory;
						break;
					}
				}
				this.directories.Remove(item);
			}
			this.CreateTagList(this.directories.ToArray());
		}
		/// <summary>
		/// Falls back to subscriptions when the account has no tags, storing each as url + "[" +
		/// title, for example "feedurl[News", which later code splits on '['. A WebException shows
		/// the network error on the UI thread and writes nothing.
		/// </summary>
		private void GetNewTags()
		{
			this.readerService = new ReaderService((string)this.settings["UserName"]);
			try
			{
				List<string> list = this.readerService.GetTags();
				if (list.Count == 0)
				{
					List<Subscription> subscriptions = this.readerService.GetSubscriptions();
					list = new List<string>(subscriptions.Count);
					foreach (Subscription subscription in subscriptions)
					{
						list.Add(subscription.Url + "[" + subscription.Title);
					}
				}
				FileHelper.WriteDirectories(list);
			}
			catch (WebException)
			{
				UIHelper.UIInvoke(delegate
				{
					MessageBox.Show(AppResource.NetworkError);
				});
			}
		}
		private void CreateTagList(string[] tags)
		{
			this.readerService = new ReaderService((string)this.settings["UserName"]);
			this.imagelists = new List<Image>(1);
			if (tags != null)
			{
				foreach (string item in tags)
				{
					string tag = item;
					// unixstamp is overwritten for each tag that has a stamp, so afterwards it
					// holds the value of the last such tag.
					if (this.settings.Contains(tag + "unixstamp"))
					{
						this.unixstamp = (long)this.settings[tag + "unixstamp"];
					}
					// tag is copied into a loop-local variable so that each queued delegate
					// captures its own value.
					UIHelper.UIInvoke(delegate
					{
						this.imagelists.Add(this.CreateTagItem(tag, 210));
					});
				}
				// Only the current page, index 0 at this point, is put into wrapgrid; the text
				// shows the page number and page count.
				UIHelper.UIInvoke(delegate
				{
					this.wrapgrid.Children.Add(this.wrapPanelLists[this.wrapPanelIndex]);
					this.txtPageIndex.Text = string.Format(AppResource.Page, (this.wrapPanelIndex + 1).ToString(), this.wrapPanelLists.Count);
				});
				// Pictures are set only after every tile has been queued; each ChangePic reads
				// storage on the UI thread.
				foreach (Image image in this.imagelists)
				{
					UIHelper.UIInvoke(delegate
					{
						this.ChangePic(image);
					});
				}
				foreach (string item in tags)
				{
					UIHelper.UIInvoke(delegate
					{
						this.performanceProgressBar1.IsIndeterminate = true;
					});
					// One thread per tag, started 100 ms apart; each receives the full directory
					// name, including any "feedurl[" prefix.
					Thread thread = new Thread(new ParameterizedThreadStart(this.GetAndSaveReaderItems));
					thread.Start(item);
					Thread.Sleep(100);
				}
			}
		}
		private void ChangePic(Image image)
		{
			string directory = "\\" + (string)this.settings["UserName"] + "\\" + image.Tag.ToString() + "\\";
			this.readeritems = (List<ReaderItem>)FileHelper.ReadIsoStorage(directory, -1);
			if (this.readeritems != null && this.readeritems.Count > 0)
			{
				// If the first stored item has no picture URL, the image keeps no source and the
				// tile shows only its background color.
				string[] picUrl = FileHelper.GetPicUrl(this.readeritems[0].Summary);
				if (picUrl != null && picUrl.Length > 0)
				{
					image.Source = new BitmapImage(new Uri(picUrl[0]));
				}
			}
		}
		/// <summary>
		/// Tile height is width / 1.1, so the width of 210 passed by CreateTagList gives about
		/// 190.9; a dark band over the top half holds the title.
		/// </summary>
		private Image CreateTagItem(string tag, int width)
		{
			Grid grid = new Grid();
			grid.CacheMode = new BitmapCache();
			grid.HorizontalAlignment = HorizontalAlignment.Left;
			grid.VerticalAlignment = VerticalAlignment.Top;
			grid.Width = width;
			grid.Height = grid.Width / 1.1;
			grid.Margin = new Thickness(0.0, 20.0, 20.0, 0.0);
			grid.Tap += new EventHandler<GestureEventArgs>(this.result_Tap);
			grid.Background = new SolidColorBrush((Color)this.settings["Color"]);
			Border border = new Border();
			border.CacheMode = new BitmapCache();
			border.Width = grid.Width;
			border.Height = grid.Height;
			border.BorderThickness = new Thickness(1.0);
			border.BorderBrush = new SolidColorBrush((Color)this.settings["Color"]);
			Rectangle rectangle = new Rectangle();
			rectangle.CacheMode = new BitmapCache();
			rectangle.Opacity = 0.4;
			rectangle.Width = grid.Width - 1.0;
			rectangle.Height = grid.Height / 2.0 - 1.0;
			rectangle.Margin = new Thickness(1.0, 1.0, 1.0, 1.0);
			rectangle.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
			rectangle.VerticalAlignment = VerticalAlignment.Top;
			Image image = new Image();
			image.CacheMode = new BitmapCache();
			image.Width = grid.Width - 1.0;
			image.Tag = tag;
			image.Stretch = Stretch.UniformToFill;
			TextBlock textBlock = new TextBlock();
			textBlock.Text = tag;
			// For "feedurl[title" the text shows the title and TextBlock.Tag keeps the URL, which
			// result_Tap passes on; a plain tag leaves TextBlock.Tag unset.
			if (tag.Split('[').Length > 1)
			{
				string[] array = tag.Split('[');
				if (array != null)
				{
					textBlock.Tag = array[0];
					textBlock.Text = array[1];
				}
			}
			textBlock.Margin = new Thickness(2.0);
			textBlock.Height = rectangle.Height;
			textBlock.FontSize = 30.0;
			textBlock.TextWrapping = TextWrapping.Wrap;
			textBlock.VerticalAlignment = VerticalAlignment.Top;
			grid.Children.Add(image);
			grid.Children.Add(border);
			grid.Children.Add(rectangle);
			grid.Children.Add(textBlock);
			MetroInMotion.SetTilt(grid, 4.0);
			// Starts a new page when none exists or the current one already holds six tiles.
			if (this.wrapPanelTemp == null || this.wrapPanelTemp.Children.Count >= 6)
			{
				this.wrapPanelTemp = new WrapPanel();
				this.wrapPanelTemp.CacheMode = new BitmapCache();
				this.wrapPanelTemp.Width = 460.0;
				this.wrapPanelLists.Add(this.wrapPanelTemp);
			}
			this.wrapPanelTemp.Children.Add(grid);
			return image;
		}
		/// <summary>
		/// Takes the first TextBlock in the tapped grid, which is the title, animates it out, and
		/// only then stores the title and the TextBlock's Tag in application state for
		/// ShowList.xaml.
		/// </summary>
		private void result_Tap(object sender, GestureEventArgs args)
		{
			Grid grid = sender as Grid;
			TextBlock textBlock = VTHelper.GetChildObject<TextBlock>(grid, "");
			if (textBlock != null)
			{
				this._flyOutAnimation.ItemFlyOut(textBlock, delegate
				{
					PhoneApplicationService.Current.State["title"] = textBlock.Text;
					PhoneApplicationService.Current.State["tag"] = textBlock.Tag;
					(Application.Current.RootVisual as PhoneApplicationFrame).Navigate(new Uri("/ShowList.xaml", UriKind.Relative));
				});
			}
		}
		private void OnFlick(object sender, FlickGestureEventArgs e)
		{
			if (e.Direction.ToString().Contains("Vertical"))
			{
				// A flick with vertical velocity below -400 moves back one page and a flick above
				// 400 moves forward one page; at either end the same page is removed and re-added
				// with the animation. RemoveAt(0) relies on wrapgrid holding only the current
				// page.
				if (e.VerticalVelocity < -400.0)
				{
					this.wrapgrid.Children.RemoveAt(0);
					if (this.wrapPanelIndex > 0)
					{
						this.wrapPanelIndex--;
					}
					this.wrapgrid.Children.Add(this.wrapPanelLists[this.wrapPanelIndex]);
					AnimationHelper.TurnsUpHalf(this.wrapgrid);
				}
				if (e.VerticalVelocity > 400.0)
				{
					this.wrapgrid.Children.RemoveAt(0);
					if (this.wrapPanelIndex < this.wrapPanelLists.Count - 1)
					{
						this.wrapPanelIndex++;
					}
					this.wrapgrid.Children.Add(this.wrapPanelLists[this.wrapPanelIndex]);
					AnimationHelper.TurnsDown(this.wrapgrid);
				}
				this.txtPageIndex.Text = string.Format(AppResource.Page, (this.wrapPanelIndex + 1).ToString(), this.wrapPanelLists.Count);
			}
		}
		private void GetAndSaveReaderItems(object tag)
		{
			string url = null;
			// For "feedurl[title" input, url gets the part before '[' and tag becomes the title; a
			// plain tag is kept whole and url stays null.
			if (tag.ToString().Split('[').Length > 1)
			{
				url = tag.ToString().Split('[')[0];
			}
			tag = (tag.ToString().Split('[').Length <= 1) ? tag.ToString().Split('[')[0] : tag.ToString().Split('[')[1];
			try
			{
				IEnumerable<ReaderItem> enumerable = null;
				// With a stored stamp, each service call also gets "ot" set to that stamp and "r"
				// set to "o"; otherwise the plain overloads are used, with 20 items requested for
				// recommendations.
				if (this.readeritems != null && this.settings.Contains(tag + "unixstamp"))
				{
					if (tag.ToString().Contains(AppResource.GoogleRecommendation))
					{
						enumerable = this.readerService.GetPopTopicItems(App.GoogleRecommendationLang, new GoogleParameter("ot", this.settings[tag.ToString() + "unixstamp"].ToString()), new GoogleParameter("r", "o"));
					}
					else if (url != null)
					{
						enumerable = this.readerService.GetFeedContent(url, new GoogleParameter("ot", this.settings[tag.ToString() + "unixstamp"].ToString()), new GoogleParameter("r", "o"));
					}
					else
					{
						enumerable = this.readerService.GetTagItems((string)tag, new GoogleParameter("ot", this.settings[tag.ToString() + "unixstamp"].ToString()), new GoogleParameter("r", "o"));
					}
				}
				else
				{
					if (tag.ToString().Contains(AppResource.GoogleRecommendation))
					{
						enumerable = this.readerService.GetPopTopicItems(App.GoogleRecommendationLang, 20);
					}
					else if (url != null)
					{
						enumerable = this.readerService.GetFeedContent(url);
					}
					else
					{
						enumerable = this.readerService.GetTagItems(tag.ToString());
					}
				}
				List<ReaderItem> list = new List<ReaderItem>(enumerable);
				// Items are sorted by ascending PublishDate, so they are saved oldest first.
				list.Sort((p1, p2) => Comparer<DateTimeOffset>.Default.Compare(p1.PublishDate, p2.PublishDate));
				foreach (ReaderItem current in list)
				{
					// Untagged items get the same "url[title" form, or the bare recommendation
					// tag, so that SaveXmlToIsoStorage files them under the directory ChangePic
					// reads back.
					if (current.Tags.Count == 0)
					{
						if (!tag.ToString().Contains(AppResource.GoogleRecommendation))
						{
							current.Tags.Add(url + "[" + tag);
						}
						else
						{
							current.Tags.Add(tag.ToString());
						}
					}
					// Runs on this worker thread, so several tag threads may save at the same
					// time.
					FileHelper.SaveXmlToIsoStorage(current, App.OfflineMode);
				}
				// Back on the UI thread, the picture of the first tile whose name contains this
				// tag is refreshed, then the stamp is recorded.
				UIHelper.UIInvoke(delegate
				{
					for (int i = 0; i < this.imagelists.Count; i++)
					{
						if (this.imagelists[i].Tag.ToString().Contains((string)tag))
						{
							this.ChangePic(this.imagelists[i]);
							break;
						}
					}
					this.UpdateItemsStatus((string)tag);
				});
			}
			catch (WebException)
			{
				// On a network failure only the progress bar stops; no stamp is written, so the
				// next run repeats the same request.
				UIHelper.UIInvoke(delegate
				{
					this.performanceProgressBar1.IsIndeterminate = false;
				});
			}
		}
		/// <summary>
		/// Stores the current time as a Unix timestamp under "&lt;tag&gt;unixstamp" and saves
		/// settings so that it persists across runs.
		/// </summary>
		private void UpdateItemsStatus(string tag)
		{
			this.performanceProgressBar1.IsIndeterminate = false;
			this.settings[tag + "unixstamp"] = UIHelper.unix_timestamp(DateTime.Now);
			this.settings.Save();
		}
		/// <summary>
		/// Reads up to 20 items from the "(All)" directory that GetNewTile fills and builds an item
		/// tile for the items chosen by the loop below.
		/// </summary>
		private void OldTile()
		{
			string directory = "\\" + (string)this.settings["UserName"] + "\\(All)\\";
			this.readeritems = (List<ReaderItem>)FileHelper.ReadIsoStorage(directory, 20);
			if (this.readeritems != null && this.readeritems.Count > 0)
			{
				int end = this.readeritems.Count;
				int start = 0;
				if (end > 20)
				{
					start = this.readeritems.Count - 20;
					end = 20;
				}
				for (int i = start; i < end; i++)
				{
					this.CreateWrapPanel(this.readeritems[i]);
				}
			}
		}
		private void CreateWrapPanel(ReaderItem ri)
		{
			// Only the first picture URL in the summary is used; without one, picurl stays null.
			string[] picUrl = FileHelper.GetPicUrl(ri.Summary);
			string picurl = null;
			if (picUrl != null && picUrl.Length > 0)
			{
				picurl = picUrl[0];
			}
			Grid grid = this.CreateItem(ri, picurl);
			grid.DataContext = ri;
		}
		
		/// <summary>
		/// Fetches items across all tags on the thread pool and relabels each item's first tag
		/// "(All)", so it is stored where OldTile reads. Items are saved without offline mode, and
		/// a tile is built for each on the UI thread. "(All)unixstamp" is written only when every
		/// item has been handled without a WebException.
		/// </summary>
		private void GetNewTile()
		{
			ThreadPool.QueueUserWorkItem(delegate(object t)
			{
				UIHelper.UIInvoke(delegate
				{
					this.performanceProgressBar1.IsIndeterminate = true;
				});
				ReaderService service = new ReaderService((string)this.settings["UserName"]);
				try
				{
					IEnumerable<ReaderItem> enumerable = null;
					if (this.readeritems != null && this.unixstamp > 1L)
					{
						enumerable = service.GetAllTagItems(new GoogleParameter("ot", this.unixstamp.ToString()), new GoogleParameter("r", "o"));
					}
					else
					{
						enumerable = service.GetAllTagItems();
					}
					this.readeritems = new List<ReaderItem>(enumerable);
					this.readeritems.Sort((p1, p2) => Comparer<DateTimeOffset>.Default.Compare(p1.PublishDate, p2.PublishDate));
					foreach (ReaderItem ri in this.readeritems)
					{
						if (ri.Tags.Count > 0)
						{
							ri.Tags[0] = "(All)";
						}
						else
						{
							ri.Tags.Add("(All)");
						}
						FileHelper.SaveXmlToIsoStorage(ri, false);
						UIHelper.UIInvoke(delegate
						{
							this.CreateWrapPanel(ri);
						});
					}
				}
				catch (WebException)
				{
					UIHelper.UIInvoke(delegate
					{
						this.performanceProgressBar1.IsIndeterminate = false;
					});
					return;
				}
				UIHelper.UIInvoke(delegate
				{
					this.performanceProgressBar1.IsIndeterminate = false;
					this.settings["(All)unixstamp"] = UIHelper.unix_timestamp(DateTime.Now);
					this.settings.Save();
				});
			});
		}
		/// <summary>
		/// BeginInvoke defers the fly-in animation until the current UI work has finished.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(delegate
			{
				this._flyOutAnimation.ItemFlyIn();
			});
		}
		
		/// <summary>
		/// Builds a 160 by 160 rounded item tile with a theme-colored band over the top half for
		/// the title. The image is clipped to the same rounded rectangle, and a gray line at the
		/// bottom shows the publish date formatted by DateConverter.
		/// </summary>
		private Grid CreateItem(ReaderItem ri, string picurl)
		{
			Grid grid = new Grid();
			grid.HorizontalAlignment = HorizontalAlignment.Left;
			grid.VerticalAlignment = VerticalAlignment.Top;
			grid.Width = 160.0;
			grid.Height = 160.0;
			grid.Margin = new Thickness(15.0);
			grid.Tap += new EventHandler<GestureEventArgs>(this.result_Tap);
			Border border = new Border();
			border.Width = grid.Width;
			border.Height = grid.Height;
			border.BorderThickness = new Thickness(2.0);
			border.BorderBrush = new SolidColorBrush((Color)this.settings["Color"]);
			border.CornerRadius = new CornerRadius(10.0, 10.0, 10.0, 10.0);
			Rectangle rectangle = new Rectangle();
			rectangle.Opacity = 0.8;
			rectangle.Width = grid.Width;
			rectangle.Height = grid.Height / 2.0;
			rectangle.Fill = border.BorderBrush;
			rectangle.VerticalAlignment = VerticalAlignment.Top;
			rectangle.RadiusX = 10.0;
			rectangle.RadiusY = 10.0;
			Image image = new Image();
			image.Width = grid.Width - 1.0;
			if (picurl != null)
			{
				BitmapImage bitmapImage = new BitmapImage(new Uri(picurl, UriKind.RelativeOrAbsolute));
				image.Source = bitmapImage;
			}
			image.Stretch = Stretch.UniformToFill;
			RectangleGeometry clip = new RectangleGeometry
			{
				Rect = new Rect(0.0, 0.0, grid.Width, grid.Height),
				RadiusX = 10.0,
				RadiusY = 10.0
			};
			image.Clip = clip;
			TextBlock textBlock = new TextBlock();
			textBlock.Text = ri.Title;
			textBlock.Margin = new Thickness(2.0);
			textBlock.Height = rectangle.Height;
			textBlock.TextWrapping = TextWrapping.Wrap;
			textBlock.VerticalAlignment = VerticalAlignment.Top;
			TextBlock textBlock2 = new TextBlock();
			textBlock2.VerticalAlignment = VerticalAlignment.Bottom;
			textBlock2.HorizontalAlignment = HorizontalAlignment.Left;
			textBlock2.Text = (new DateConverter().Convert(ri.PublishDate, null, null, null) as string);
			textBlock2.Margin = new Thickness(5.0);
			textBlock2.Foreground = new SolidColorBrush(Color.FromArgb(220, 120, 120, 120));
			grid.Children.Add(image);
			grid.Children.Add(border);
			grid.Children.Add(rectangle);
			grid.Children.Add(textBlock);
			grid.Children.Add(textBlock2);
			MetroInMotion.SetTilt(grid, 4.0);
			return grid;
		}
	}
}
