/*
 * Presents an IOLWrapper project as an IProject. On construction it wraps each stored series in a
 * Series, which loads its image ids and labels, and selects the series named "Labeled" as current.
 * Name and Path read and write the underlying project directly. Images are loaded as Image or
 * WriteableLabelImage, and a label image is found through the sample id of a source image within a
 * chosen series. Lookups that time out become ImageLoadingException, while IOLException during
 * initialization or series creation is rethrown as a project-specific exception.
 */
using IOLWrapper;
using SegmentationData.Exceptions;
using SegmentationData.Interfaces;
using System;
using System.Collections.Generic;


namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    public class Project : IProject
    {
        private readonly IOLWrapper.ManagedProject managedProject;

        public string Path
        {
            get
            {
                return managedProject.getPath();
            }
        }

        public string Name
        {
            get
            {
                return managedProject.getName();
            }
            set
            {
                managedProject.setName(value);
            }
        }
        /// <summary>
        /// Held only in memory; unlike Name, it is not written to the project.
        /// </summary>
        public string Description { get; set; }
        public ISeries CurrentSeries { get; set; }
        public List<ISeries> SeriesList { get; private set; }

        public Project(IOLWrapper.ManagedProject managedProject)
        {
            this.managedProject = managedProject;
            Init();
        }

        private void Init()
        {
            SeriesList = new List<ISeries>();

            try
            {
                // Any IOLException raised here, including one from a Series loading its images and
                // labels, becomes ProjectInitException.
                List<IOLWrapper.ManagedSeries> managedSeriesList = managedProject.getAllSeries();
                int index = 0;
                int labeledIndex = 0;
                foreach (IOLWrapper.ManagedSeries managedSeries in managedSeriesList)
                {
                    // If several series share this name, the last one wins; if none has it, index
                    // 0 is used.
                    if(managedSeries.getName() == "Labeled")
                    {
                        labeledIndex = index;
                    }
                    SeriesList.Add(new Series(managedProject, managedSeries));
                    index += 1;
                }

                // With a single series, CurrentSeries stays null even if that series is named
                // Labeled.
                if (SeriesList.Count >= 2)
                {
                    CurrentSeries = SeriesList[labeledIndex];
                }
            }
            catch (IOLException)
            {
                throw new ProjectInitException("An error occured during the initialization of the project", this);
            }
        }

        /// <summary>
        /// A project counts as valid as soon as it has at least one series.
        /// </summary>
        public bool CheckValidity()
        {
            return SeriesList.Count > 0;
        }

        public void AddSeries(ISeries series)
        {
            SeriesList.Add(series);
        }

        public IImage GetImage(string imageId)
        {
            ManagedImage managedImage = null;
            try
            {
                // 500 ms and 10 are passed to OperationRetry.Do; only its timeout is translated,
                // and other exceptions pass through.
                managedImage = OperationRetry.Do(() => managedProject.getImage(imageId), TimeSpan.FromMilliseconds(500), 10);
                return new Image(managedProject, managedImage);
            }
            catch (OperationTimeoutException)
            {
                throw new ImageLoadingException("Unable to load the image");
            }
        }

        /// <summary>
        /// Unlike the overload that takes a source series, this one does not add the created series
        /// to SeriesList.
        /// </summary>
        public ISeries CreateSeries(string seriesName)
        {
            ManagedSeries creationSeries = new ManagedSeries();
            creationSeries.setName(seriesName);
            creationSeries.setCreationDate(ManagedDateTime.Now());

            try
            {
                string createdSeriesId = managedProject.createSeries(creationSeries);
                return new Series(managedProject, managedProject.getSeries(createdSeriesId));
            }
            catch (IOLException e)
            {
                throw new CreateSeriesException(e.Message, this);
            }
        }

        public ISeries CreateSeries(string seriesName, ISeries series)
        {
            ManagedSeries creationSeries = new ManagedSeries();
            creationSeries.setName(seriesName);
            creationSeries.setCreationDate(ManagedDateTime.Now());
            // The source must be a Series from this loader, because its Id is read through a cast.
            string sourceSeriesId = ((Series)series).Id;
            try
            {
                string createdSeriesId = managedProject.createSeries(creationSeries, managedProject.getSeries(sourceSeriesId));
                Series newSeries = new Series(managedProject, managedProject.getSeries(createdSeriesId));
                SeriesList.Add(newSeries);
                return newSeries;
            }
            catch (IOLException e)
            {
                throw new CreateSeriesException(e.Message, this);
            }
        }

        /// <summary>
        /// Finds, in currentSeries, the image belonging to the same sample as sourceImage; both
        /// arguments must be this loader's Image and Series.
        /// </summary>
        private ManagedImage GetManagedImageForSeries(IImage sourceImage, ISeries currentSeries)
        {
            string sampleId = ((Image)sourceImage).ManagedImage.getSampleId();
            try
            {
                return OperationRetry.Do(() => managedProject.getImageForSampleInSeries(sampleId, ((Series)currentSeries).Id), TimeSpan.FromMilliseconds(300), 10);
            }
            catch (OperationTimeoutException)
            {
                throw new ImageLoadingException("Unable to load the image " + sourceImage.Name + " for the labeling task " + currentSeries.Name);
            }
        }

        public IImage getImageForSeries(IImage sourceImage, ISeries currentSeries)
        {
            ManagedImage managedImage = GetManagedImageForSeries(sourceImage, currentSeries);
            if (managedImage == null)
            {
                return null;
            }
            Image image = new Image(managedProject, managedImage);

            // The check runs after the constructor's conversion, so a stored INT8 image arrives as
            // UINT8 and passes, whereas GetWriteableLabel checks the stored type and would reject
            // it.
            if (image.PrimitiveType != ManagedImageMedia.PrimitiveType.TYPE_UINT8)
            {
                throw new ImageLoadingException("Label image must be 8-bit unsigned int (grayscale).");
            }
            return image; 
        }

        /// <summary>
        /// Same lookup as getImageForSeries, but the result is an editable label whose constructor
        /// requires the stored media itself to be UINT8.
        /// </summary>
        public WriteableLabelImage GetWriteableLabel(IImage sourceImage, ISeries currentSeries)
        {
            ManagedImage managedImage = GetManagedImageForSeries(sourceImage, currentSeries);
            if (managedImage == null)
            {
                return null;
            }
            return new WriteableLabelImage(managedProject, managedImage);
        }
    }
}
